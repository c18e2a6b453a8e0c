using System.Linq;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>What the projects tab shows: the project picked in the tree, or the search.</summary>
    public partial class ProjectVM
    {
        private ProjectItemVM projectItemVM;
        private ProjectSearchVM selectedMenu;

        /// <summary>The project the tab shows; picking one closes the search.</summary>
        public ProjectItemVM ProjectItemVM
        {
            get => projectItemVM;
            set
            {
                SetProperty(ref projectItemVM, value);
                SelectedMenu = null;
                RaisePropertyChanged(nameof(IsProjectShown));
            }
        }

        /// <summary>The view shown in place of the project: the search (<see cref="Search"/>); null while the project is shown.</summary>
        public ProjectSearchVM SelectedMenu
        {
            get => selectedMenu;
            set
            {
                if (SetProperty(ref selectedMenu, value))
                {
                    RaisePropertyChanged(nameof(IsSearchShown));
                    RaisePropertyChanged(nameof(IsProjectShown));
                }
            }
        }

        public bool IsSearchShown => SelectedMenu != null;

        public bool IsProjectShown => SelectedMenu == null && ProjectItemVM != null;

        /// <summary>Shows the project of that id; gives whether the tree holds one.</summary>
        public bool SelectProject(string projectItemId)
        {
            var item = ProjectItemVMs.FirstOrDefault(p => p.Item.ProjectItemId == projectItemId);
            if (item != null)
                ProjectItemVM = item;
            return item != null;
        }
    }
}
