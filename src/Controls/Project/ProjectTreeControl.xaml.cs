using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows;
using LanvaNo.Windows.Project;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// The project folders and projects of the project tree (<see cref="ProjectTreeBaseVM"/>), to
    /// choose a folder or a project from, on a plain WPF tree view.
    /// </summary>
    public partial class ProjectTreeControl : UserControl
    {
        private ProjectVM dragDropProjectVM;

        private Point dragStart;

        public ProjectTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>Raised when a project made by <see cref="CreateNewProject"/> is in the tree.</summary>
        public event EventHandler<ProjectItemVM> NewProjectCreated;

        public IEnumerable ItemsSource
        {
            get => tvProjects.ItemsSource;
            set => tvProjects.ItemsSource = value;
        }

        public ProjectTreeBaseVM SelectedItem => tvProjects.SelectedItem as ProjectTreeBaseVM;

        public ProjectTreeBaseVM GetSelectedItem() => SelectedItem;

        /// <summary>A project is selected.</summary>
        public bool IsItemSelected() => SelectedItem is ProjectItemVM;

        /// <summary>A folder is selected: the root that new projects go into.</summary>
        public bool IsRootSelected() => SelectedItem is ProjectFolderVM;

        /// <summary>
        /// Shows the folder given, with all it holds, as the tree's root, selected; the tree's own
        /// root (which has no name) shows what it holds, with nothing selected.
        /// </summary>
        public void ReloadTreeListByRootFolder(ProjectTreeBaseVM root)
        {
            if (root == null || root.ParentVM == null)
            {
                ItemsSource = root?.Children;
                return;
            }
            ItemsSource = new[] { root };
            void SelectRoot(object sender, EventArgs e)
            {
                if (tvProjects.ItemContainerGenerator.ContainerFromItem(root) is not TreeViewItem container)
                    return;
                tvProjects.ItemContainerGenerator.StatusChanged -= SelectRoot;
                container.IsExpanded = true;
                container.IsSelected = true;
            }
            tvProjects.ItemContainerGenerator.StatusChanged += SelectRoot;
        }

        /// <summary>Lets the user drag a folder or a project into another folder of the project's tree.</summary>
        public void SetTreeDragDropManager(ProjectVM projectVM)
        {
            if (dragDropProjectVM == null)
            {
                tvProjects.AllowDrop = true;
                tvProjects.PreviewMouseLeftButtonDown += (s, e) => dragStart = e.GetPosition(tvProjects);
                tvProjects.PreviewMouseMove += TvProjects_PreviewMouseMove;
                tvProjects.Drop += TvProjects_Drop;
            }
            dragDropProjectVM = projectVM;
        }

        private void TvProjects_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || SelectedItem == null || SelectedItem.ParentVM == null)
                return;
            Vector moved = e.GetPosition(tvProjects) - dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            DragDrop.DoDragDrop(tvProjects, new DataObject(typeof(ProjectTreeBaseVM), SelectedItem), DragDropEffects.Move);
        }

        private void TvProjects_Drop(object sender, DragEventArgs e)
        {
            var node = e.Data.GetData(typeof(ProjectTreeBaseVM)) as ProjectTreeBaseVM;
            var target = (e.OriginalSource as FrameworkElement)?.DataContext as ProjectTreeBaseVM;
            var folder = target as ProjectFolderVM ?? target?.ParentVM;
            if (node == null || folder == null || node.ParentVM == folder)
                return;
            try
            {
                dragDropProjectVM.Move(node, folder);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message);
            }
        }

        /// <summary>
        /// The projects tab's tree menu on the clicked node: a new folder or project in its folder
        /// (the root when nothing is picked), and rename or delete (a folder with all it holds, once
        /// the user confirms); a blank name is refused with a message.
        /// </summary>
        public void SetTreeMenu(ProjectVM projectVM)
        {
            tvProjects.PreviewMouseRightButtonDown += (s, e) =>
            {
                var element = e.OriginalSource as DependencyObject;
                while (element is Visual && element is not TreeViewItem)
                    element = VisualTreeHelper.GetParent(element);
                if (element is TreeViewItem item)
                    item.IsSelected = true;
            };
            var newFolder = new MenuItem { Header = "New folder" };
            newFolder.Click += (s, e) => RunTreeJob(() =>
            {
                var name = InputWindow.Show("New folder", owner: Window.GetWindow(this));
                if (name != null)
                    (SelectedItem as ProjectFolderVM ?? SelectedItem?.ParentVM ?? projectVM.ProjectFolderVM).CreateFolder(name);
                return Task.CompletedTask;
            });
            var newProject = new MenuItem { Header = "New project" };
            newProject.Click += (s, e) => CreateNewProject();
            var rename = new MenuItem { Header = "Rename" };
            rename.Click += (s, e) => RunTreeJob(async () =>
            {
                var name = InputWindow.Show("Rename", text: SelectedItem.Name, owner: Window.GetWindow(this));
                if (name != null)
                    await projectVM.RenameAsync(SelectedItem, name);
            });
            var delete = new MenuItem { Header = "Delete" };
            delete.Click += (s, e) => RunTreeJob(async () =>
            {
                if (MessageUtils.Confirm(Window.GetWindow(this), $"Delete \"{SelectedItem.Name}\" with all it holds?"))
                    await projectVM.DeleteAsync(SelectedItem);
            });
            var menu = new ContextMenu { Items = { newFolder, newProject, rename, delete } };
            menu.Opened += (s, e) => rename.IsEnabled = delete.IsEnabled = SelectedItem != null;
            tvProjects.ContextMenu = menu;
        }

        private async void RunTreeJob(Func<Task> job)
        {
            try
            {
                await job();
            }
            catch (InputInvalidException ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message);
            }
        }

        /// <summary>Opens the new project window on the selected folder; the project made is selected.</summary>
        public void CreateNewProject()
        {
            var projectVM = dragDropProjectVM ?? DataContext as ProjectVM;
            ProjectTreeBaseVM folder = SelectedItem as ProjectFolderVM ?? SelectedItem?.ParentVM ?? projectVM.ProjectFolderVM;
            var window = new ProjectNewWindow(projectVM, folder, null, Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));
            if (window.ShowDialog() == true && window.ProjectItemVM != null)
                NewProjectCreated?.Invoke(this, window.ProjectItemVM);
        }

        /// <summary>
        /// Opens the tree along the path (the folders from the root down, then the node) and selects
        /// the node; a folder of the path that the tree doesn't show is passed over. Gives whether
        /// the node was found.
        /// </summary>
        public async Task<bool> ExpandProjectItemVMToPath(IList<ProjectTreeBaseVM> pathList)
        {
            ItemsControl parent = tvProjects;
            TreeViewItem found = null;
            foreach (var node in pathList)
            {
                await Dispatcher.InvokeAsync(parent.UpdateLayout, DispatcherPriority.Loaded);
                if (parent.ItemContainerGenerator.ContainerFromItem(node) is not TreeViewItem container)
                    continue;
                container.IsExpanded = true;
                parent = found = container;
            }
            if (found == null || found.DataContext != pathList[pathList.Count - 1])
                return false;
            found.IsSelected = true;
            found.BringIntoView();
            return true;
        }
    }
}
