// Stand-in for DevExpress WPF: a lookup editor, a ComboBoxEdit whose popup may hold a grid (from
// PopupContentTemplate); a row clicked in that grid becomes the selected item. Its own text box
// is where a new token is typed: an implicit ButtonEdit style in its resources applies to it.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEdit : ComboBoxEdit
    {
        public LookUpEdit()
        {
            PopupOpened += (s, e) => AttachGrid();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (Style == null && Resources[typeof(ButtonEdit)] is Style tokenEditorStyle)
                Style = tokenEditorStyle;
        }

        /// <summary>The text in the edit box.</summary>
        public string EditText => textBox.Text;

        public string SelectedText => textBox.SelectedText;

        /// <summary>Puts the keyboard focus into the edit box.</summary>
        public void ShowEditor()
        {
            textBox.Focus();
            textBox.CaretIndex = textBox.Text.Length;
        }

        /// <summary>The grid in the popup, once the popup has been shown.</summary>
        public GridControl GetGridControl()
        {
            var control = (Control)PopupContentControl;
            control.ApplyTemplate();
            return control.Template?.FindName("PART_GridControl", control) as GridControl
                ?? LayoutTreeHelper.GetVisualChildren(control).OfType<GridControl>().FirstOrDefault();
        }

        private void AttachGrid()
        {
            var grid = GetGridControl();
            if (grid == null)
                return;
            if (grid.ItemsSource == null && grid.ReadLocalValue(DataControlBase.ItemsSourceProperty) == DependencyProperty.UnsetValue)
                grid.ItemsSource = ItemsSource;
            grid.PreviewMouseLeftButtonUp -= OnGridClick;
            grid.PreviewMouseLeftButtonUp += OnGridClick;
        }

        private void OnGridClick(object sender, MouseButtonEventArgs e)
        {
            var grid = (GridControl)sender;
            if (grid.HitTest(e.OriginalSource as DependencyObject).InRow)
                Dispatcher.BeginInvoke(new System.Action(() => ClosePopup(PopupCloseMode.Normal)));
        }

        private protected override void AcceptPopupValue(PopupCloseMode mode)
        {
            if (PopupContentTemplate == null)
            {
                base.AcceptPopupValue(mode);
                return;
            }
            var row = GetGridControl()?.CurrentItem;
            if (mode == PopupCloseMode.Normal && row != null)
                SelectedItem = row;
        }
    }
}
