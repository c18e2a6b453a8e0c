using DevExpress.Xpf.Editors;
using System.Windows;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The program's one-line text editor.
    /// </summary>
    public class GeneralTextEdit : TextEdit
    {
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(nameof(NullText), typeof(string), typeof(GeneralTextEdit),
            new PropertyMetadata(null, (d, e) => ((GeneralTextEdit)d).ToolTip = e.NewValue));

        /// <summary>The hint shown for an empty editor (as its tooltip).</summary>
        public string NullText
        {
            get => (string)GetValue(NullTextProperty);
            set => SetValue(NullTextProperty, value);
        }

        public string GetText() => Text;

        public void SetText(string text) => Text = text ?? string.Empty;

        public void SelectAll() => (EditCore as System.Windows.Controls.TextBox)?.SelectAll();

        public System.Windows.Controls.ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => System.Windows.Controls.ScrollViewer.GetHorizontalScrollBarVisibility(EditCore);
            set => System.Windows.Controls.ScrollViewer.SetHorizontalScrollBarVisibility(EditCore, value);
        }

        /// <summary>
        /// Focuses the editor; an editor that is not loaded yet takes the focus once it is.
        /// </summary>
        public void FocusSave()
        {
            if (IsLoaded)
            {
                Focus();
                return;
            }

            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                Loaded -= onLoaded;
                Focus();
            };
            Loaded += onLoaded;
        }
    }
}
