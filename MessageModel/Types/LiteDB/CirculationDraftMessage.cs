using System;
using System.Collections.Generic;

namespace LanvaNo.Types.LiteDB
{
    /// <summary>
    /// A circulation mail kept as a draft, a document of the circulation's LiteDB store.
    /// </summary>
    public class CirculationDraftMessage
    {
        public int Id { get; set; }

        public int FolderId { get; set; }

        public string From { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> Attachments { get; set; } = new List<string>();

        public bool IsStarred { get; set; }

        /// <summary>The mail's last save in its account's Drafts folder (its IMAP id).</summary>
        public string DraftUid { get; set; }

        public DateTime Saved { get; set; }
    }
}
