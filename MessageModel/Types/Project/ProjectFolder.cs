using System;

namespace LanvaNo.Types.Project
{
    /// <summary>A folder of the project tree; a folder without a parent stands under the root.</summary>
    public class ProjectFolder
    {
        public string ProjectFolderId { get; set; } = Guid.NewGuid().ToString("N");

        public string ParentId { get; set; }

        public string Name { get; set; }
    }
}
