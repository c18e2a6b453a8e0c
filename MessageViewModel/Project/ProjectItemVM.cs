using System;
using System.Linq;
using LanvaNo.Types.Project;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// A project as the project screens show it.
    /// </summary>
    public class ProjectItemVM : ViewModelBase
    {
        public ProjectItemVM(ProjectItem projectItem)
        {
            ProjectItem = projectItem;
        }

        public ProjectItem ProjectItem { get; }

        /// <summary>
        /// The name of the user in the project's share list with the given id (compared ignoring
        /// case), or null when no such user is listed.
        /// </summary>
        public string OwnerName(string ownerUserId) =>
            ProjectItem.SharedUsers.FirstOrDefault(user => string.Equals(user.Id, ownerUserId, StringComparison.OrdinalIgnoreCase))?.Name;
    }
}
