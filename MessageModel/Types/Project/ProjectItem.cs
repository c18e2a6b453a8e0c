using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A project: its information, its plan and progress dates, the mails kept in it and how it
    /// is shared.
    /// </summary>
    public class ProjectItem : INotifyPropertyChanged
    {
        private string name;
        private SharingStatus sharing;
        private ProjectShareData shareData;

        public ProjectItem()
        {
        }

        public ProjectItem(string name, string projectFolderId)
        {
            this.name = name;
            ProjectFolderId = projectFolderId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProjectItemId { get; set; } = Guid.NewGuid().ToString("N");

        public string ProjectFolderId { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        /// <summary>The user who made the project; null for the signed-in user's own projects.</summary>
        public string OwnerId { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Remark { get; set; }

        public string Status { get; set; }

        public DateTime? PlanStartDateTime { get; set; }

        public DateTime? PlanEndDateTime { get; set; }

        public DateTime? RealStartDateTime { get; set; }

        public DateTime? RealEndDateTime { get; set; }

        public SharingStatus Sharing { get => sharing; set => Set(ref sharing, value, nameof(SharingStatus)); }

        public ProjectShareData ShareData { get => shareData; set => Set(ref shareData, value); }

        /// <summary>The project's share list, its owner included.</summary>
        public List<ProjectSharedUser> SharedUsers { get; set; } = new List<ProjectSharedUser>();

        /// <summary>The mails kept in the project.</summary>
        public List<ProjectMail> Mails { get; set; } = new List<ProjectMail>();

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
