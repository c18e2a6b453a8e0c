using LanvaNo.Types.Project;
using System;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>A folder of the project tree; the root has no ProjectFolder.</summary>
    public class ProjectFolderVM : ProjectTreeBaseVM
    {
        /// <summary>The root of the project's tree.</summary>
        public ProjectFolderVM(ProjectVM projectVM)
        {
            ProjectVM = projectVM;
        }

        public ProjectFolderVM(ProjectVM projectVM, ProjectFolder projectFolder)
        {
            ProjectVM = projectVM;
            ProjectFolder = projectFolder;
        }

        public ProjectVM ProjectVM { get; }

        public ProjectFolder ProjectFolder { get; }

        public bool IsRoot => ProjectFolder == null;

        public override string Name => ProjectFolder?.Name ?? string.Empty;

        internal void RaiseNameChanged() => RaisePropertyChanged(nameof(Name));

        /// <summary>Makes the project in this folder; a blank name is refused.</summary>
        public Task<ProjectItemVM> CreateNewItem(ProjectItem projectItem)
        {
            ProjectVM.CheckName(projectItem.Name);
            projectItem.ProjectFolderId = ProjectFolder?.ProjectFolderId;
            if (projectItem.CreatedDate == default)
                projectItem.CreatedDate = DateTime.Now;
            ProjectVM.Store.Projects.Add(projectItem);
            ProjectVM.Store.Save();
            return Task.FromResult(ProjectVM.AddNode(this, new ProjectItemVM(ProjectVM, projectItem)));
        }

        /// <summary>Makes a folder in this folder; a blank name is refused.</summary>
        public ProjectFolderVM CreateFolder(string name)
        {
            ProjectVM.CheckName(name);
            var folder = new ProjectFolder { Name = name, ParentId = ProjectFolder?.ProjectFolderId };
            ProjectVM.Store.Folders.Add(folder);
            ProjectVM.Store.Save();
            return ProjectVM.AddNode(this, new ProjectFolderVM(ProjectVM, folder));
        }
    }
}
