using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaNo.Controls.Circulation;

namespace LanvaNo.Windows
{
    /// <summary>The circulation tab, and the day change that its lists redraw their date texts on.</summary>
    public partial class MainWindow
    {
        public event Action DateChanged
        {
            add { DateChangedHandler += value; }
            remove { DateChangedHandler -= value; }
        }

        public void AddDateTimeChanged(Action handler) => DateChanged += handler;

        public void RemoveDateTimeChanged(Action handler) => DateChanged -= handler;

        /// <summary>
        /// The circulation tab, on the factory's CirculationVM: the folder tree beside the tab's
        /// control (the focused folder's circulations and drafts, the circulation's card and members).
        /// </summary>
        private Grid CreateCirculationTab()
        {
            var tab = new Grid { DataContext = MessageLauncher.ViewModelFactory.GetInstance().CirculationVM };
            tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            tab.ColumnDefinitions.Add(new ColumnDefinition());
            var control = new CirculationControl();
            Grid.SetColumn(control, 1);
            var tree = new CirculationTreeControl();
            tree.FocusedRowChanged += control.SetCirculationDocumentList;
            tab.Children.Add(tree);
            tab.Children.Add(control);
            return tab;
        }
    }
}
