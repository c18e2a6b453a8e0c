using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A mail kept in a project: what the project needs of it to list, find and open it again in
    /// its account (account, folder, UID and message id) and what it shows (subject, sender, date).
    /// </summary>
    public partial class ProjectMail
    {
        public string ProjectMessageId { get; set; } = Guid.NewGuid().ToString("N");

        public string AccountId { get; set; }

        public string FolderName { get; set; }

        public uint Uid { get; set; }

        public string MessageId { get; set; }

        public string Subject { get; set; }

        public string Sender { get; set; }

        public DateTime Date { get; set; }

        /// <summary>When the mail was added to the project.</summary>
        public DateTime DateSent { get; set; }

        public bool Seen { get; set; }

        public bool Starred { get; set; }

        /// <summary>The ids of the labels the user gave the mail in the project.</summary>
        public List<string> Labels { get; set; } = new List<string>();
    }
}
