using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// The project's work with the server that follows a change of its share: once the share has
    /// started, the owner's copy is sent to the server; once a shared project is accepted, its
    /// comments are read.
    /// </summary>
    public static class ProjectTask
    {
        public enum ProjectSyncType
        {
            /// <summary>The owner's copy goes to the server.</summary>
            Share,
            /// <summary>The shared project's comments are read from the server.</summary>
            Project,
        }

        /// <summary>Starts the sync; the window does not wait for it.</summary>
        public static Task PostSyncAdd(ProjectItemVM projectItemVM, ProjectSyncType syncType) =>
            syncType == ProjectSyncType.Share ? projectItemVM.PublishAsync() : projectItemVM.LoadCommentsAsync();
    }
}
