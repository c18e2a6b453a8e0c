using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// What a mail list shows of a message: its id, subject, sender, when it arrived, whether it
    /// was read, its attachments, whether it is flagged, its labels and its importance.
    /// </summary>
    public class MailMessageHeader
    {
        public string Sid { get; set; }

        public string Subject { get; set; }

        public MailAddress From { get; set; } = new MailAddress();

        public List<MailAddress> To { get; set; } = new List<MailAddress>();

        public DateTime? ReceivedDate { get; set; }

        public bool Read { get; set; }

        public bool HasAttachments { get; set; }

        /// <summary>The attachments' file names.</summary>
        public List<string> AttachmentNames { get; set; } = new List<string>();

        /// <summary>Its Message-ID, which a card made from it names.</summary>
        public string MessageId { get; set; }

        /// <summary>Its importance as its headers give it (High, Low, Normal and the like).</summary>
        public string Priority { get; set; }

        public bool Flagged { get; set; }

        /// <summary>The ids of the labels the message has.</summary>
        public List<string> Labels { get; set; } = new List<string>();
    }
}
