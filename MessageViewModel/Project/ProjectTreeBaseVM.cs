using System.Collections.ObjectModel;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>A node of the project tree: a folder or a project.</summary>
    public abstract class ProjectTreeBaseVM : ViewModelBase
    {
        private ProjectFolderVM parentVM;

        public abstract string Name { get; }

        /// <summary>The folder that holds the node; null for the root.</summary>
        public ProjectFolderVM ParentVM
        {
            get => parentVM;
            internal set => SetProperty(ref parentVM, value);
        }

        public ProjectFolderVM Parent => ParentVM;

        public ProjectFolderVM ParentFolder => ParentVM;

        public ObservableCollection<ProjectTreeBaseVM> Children { get; } = new ObservableCollection<ProjectTreeBaseVM>();
    }
}
