using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.ViewModel.Project;
using System.Windows;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// ProjectTreeWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class ProjectTreeWindow : BaseWindow
    {
        #region [Properties]

        /// <summary>
        /// ProjectVM <see cref="ProjectVM"/>
        /// </summary>
        private ProjectVM ViewModel => (ProjectVM)DataContext;

        /// <summary>
        /// Seçilen ProjectItemVM <see cref="ProjectItemVM"/>
        /// </summary>
        public ProjectItemVM SelectedProjectItemVM { get; private set; }

        #endregion [Properties]

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectVM"></param>
        public ProjectTreeWindow(ProjectVM projectVM)
        {
            InitializeComponent();

            DataContext = projectVM;
        }

        /// <summary>
        /// Yeni butonu Clicked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewProjectButton_Click(object sender, RoutedEventArgs e)
        {
            // The target folder comes from the selection: a selected folder is used as is, any
            // other item gives its parent, and nothing selected gives null.
            ProjectTreeBaseVM item = ptcProjectTree.SelectedItem;
            ProjectTreeBaseVM folderVM;
            if (item is ProjectFolderVM)
                folderVM = item as ProjectFolderVM;
            else
                folderVM = item != null ? item.ParentVM : null;

            // Falls back to the root folder when there is no selection or the selected item has no
            // parent, so the new project always has a folder.
            if (folderVM == null)
                folderVM = ViewModel.ProjectFolderVM;

            // Passes this window as owner so the dialog opens centred over it; the result is
            // ignored here.
            ProjectNewWindow projectWindow = new ProjectNewWindow(ViewModel, folderVM, null, this.ToWindowPosition(WindowStartupLocation.CenterOwner));
            projectWindow.ShowDialog();
        }

        /// <summary>
        /// İptal butonu Clicked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        /// <summary>
        /// Ok butonu Clicked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var projectItemVM = ptcProjectTree.SelectedItem as ProjectItemVM;
            // Only a project item can be confirmed; folders or no selection keep the dialog open
            // with a message.
            if (projectItemVM == null)
            {
                DXMessageBox.Show(this, "Please select a project.");
                return;
            }

            // Set before DialogResult, because setting DialogResult closes the window and the
            // caller then reads this property.
            SelectedProjectItemVM = projectItemVM;
            DialogResult = true;
        }
    }
}
