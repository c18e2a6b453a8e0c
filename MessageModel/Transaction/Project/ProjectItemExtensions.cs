using System;
using System.Linq;
using LanvaNo.Types.Project;

namespace LanvaNo.Transaction.Project
{
    /// <summary>
    /// Reads a project's sharing: its status, its owner and whom it is shared with.
    /// </summary>
    public static class ProjectItemExtensions
    {
        public static LanvaNo.Types.Project.SharingStatus SharingStatus(this ProjectItem project) => project.Sharing;

        /// <summary>True when the user is in the project's share list; ids are compared ignoring case.</summary>
        public static bool IsSharedWith(this ProjectItem project, string userId) =>
            project.SharedUsers.Any(user => string.Equals(user.Id, userId, StringComparison.OrdinalIgnoreCase));

        /// <summary>The share list's owner entry, or null when the list has none.</summary>
        public static ProjectSharedUser Owner(this ProjectItem project) => project.SharedUsers.FirstOrDefault(user => user.IsOwner);

        public static string UserId(this ProjectSharedUser user) => user.Id;
    }
}
