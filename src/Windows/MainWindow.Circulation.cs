using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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

        /// <summary>Opens the projects tab, where a circulation's linked project is shown.</summary>
        public Task<bool> OpenProjectAsync(int projectId)
        {
            TcMain.SelectedItem = TiProject;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The circulation tab, on the factory's CirculationVM: the folder tree, and beside it the
        /// focused folder's circulations over its drafts.
        /// </summary>
        private Grid CreateCirculationTab()
        {
            var tab = new Grid { DataContext = MessageLauncher.ViewModelFactory.GetInstance().CirculationVM };
            tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            tab.ColumnDefinitions.Add(new ColumnDefinition());
            tab.RowDefinitions.Add(new RowDefinition());
            tab.RowDefinitions.Add(new RowDefinition());
            var tree = new CirculationTreeControl();
            Grid.SetRowSpan(tree, 2);
            var list = new CirculationItemListControl();
            list.SetBinding(CirculationItemListControl.CirculationFolderVMProperty, new Binding("FocusedFolderVM"));
            list.SetBinding(CirculationItemListControl.CirculationListProperty, new Binding("FocusedFolderVM.CirculationList"));
            list.SetBinding(CirculationItemListControl.TotalCirculationCountProperty, new Binding("FocusedFolderVM.TotalCirculationCount"));
            var drafts = new CirculationDraftMailListControl();
            drafts.SetBinding(CirculationDraftMailListControl.FolderVMProperty, new Binding("FocusedFolderVM"));
            drafts.SetBinding(CirculationDraftMailListControl.DraftMessageListProperty, new Binding("FocusedFolderVM.DraftMessageMgr.Messages"));
            drafts.SetBinding(CirculationDraftMailListControl.TotalMessageCountProperty, new Binding("FocusedFolderVM.DraftMessageMgr.TotalMessageCount"));
            foreach (var (control, row) in new (FrameworkElement, int)[] { (list, 0), (drafts, 1) })
            {
                Grid.SetColumn(control, 1);
                Grid.SetRow(control, row);
                tab.Children.Add(control);
            }
            tab.Children.Add(tree);
            return tab;
        }
    }
}
