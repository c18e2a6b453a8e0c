using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using LanvaNo.Controls.Project;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Windows
{
    /// <summary>The projects tab: the project tree beside the tab's control, which shows the picked project or the search.</summary>
    public partial class MainWindow
    {
        private ProjectTreeControl projectTreeControl;

        /// <summary>
        /// Opens the projects tab on the project of that id (the tree opened down to it); gives
        /// whether the tree holds one.
        /// </summary>
        public async Task<bool> OpenProjectAsync(string projectId)
        {
            TcMain.SelectedItem = TiProject;
            var projectVM = MessageLauncher.ViewModelFactory.GetInstance().ProjectVM;
            if (!projectVM.SelectProject(projectId))
                return false;
            var path = new List<ProjectTreeBaseVM>();
            for (ProjectTreeBaseVM node = projectVM.ProjectItemVM; node.ParentVM != null; node = node.ParentVM)
                path.Insert(0, node);
            await projectTreeControl.ExpandProjectItemVMToPath(path);
            return true;
        }

        /// <summary>
        /// The projects tab, on the factory's ProjectVM (read here): the tree (a project picked
        /// there is shown) under the search button (the search is shown) beside the tab's control.
        /// </summary>
        private Grid CreateProjectTab()
        {
            var projectVM = MessageLauncher.ViewModelFactory.GetInstance().ProjectVM;
            // The window is made once the user has signed in: his projects are read then, and
            // none of the user before is shown.
            projectVM.ProjectItemVM = null;
            _ = projectVM.LoadAsync();
            var tab = new Grid { DataContext = projectVM };
            tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            tab.ColumnDefinitions.Add(new ColumnDefinition());
            projectTreeControl = new ProjectTreeControl();
            projectTreeControl.SetTreeDragDropManager(projectVM);
            void ShowPickedProject(object sender, RoutedEventArgs e)
            {
                if (projectTreeControl.SelectedItem is ProjectItemVM item)
                    projectVM.ProjectItemVM = item;
            }
            projectTreeControl.tvProjects.SelectedItemChanged += (s, e) => ShowPickedProject(s, e);
            projectTreeControl.tvProjects.PreviewMouseLeftButtonUp += ShowPickedProject;
            var search = new SimpleButton { Content = "Search", Margin = new Thickness(2) };
            search.Click += (s, e) => projectVM.SelectedMenu = projectVM.Search;
            var tree = new DockPanel();
            DockPanel.SetDock(search, Dock.Top);
            tree.Children.Add(search);
            tree.Children.Add(projectTreeControl);
            var control = new ProjectControl();
            control.NewProjectCreated += (s, item) => projectVM.ProjectItemVM = item;
            Grid.SetColumn(control, 1);
            tab.Children.Add(tree);
            tab.Children.Add(control);
            return tab;
        }
    }
}
