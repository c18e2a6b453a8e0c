using System.Collections.Generic;

namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A project and how it is shared.
    /// </summary>
    public class ProjectItem
    {
        public SharingStatus Sharing { get; set; }

        /// <summary>The project's share list, its owner included.</summary>
        public List<ProjectSharedUser> SharedUsers { get; set; } = new List<ProjectSharedUser>();
    }
}
