using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// What a mail list shows of a message: its id, subject, sender, when it arrived, whether it
    /// was read, whether it has attachments, is flagged, and its labels.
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

        public bool Flagged { get; set; }

        /// <summary>The ids of the labels the message has.</summary>
        public List<string> Labels { get; set; } = new List<string>();
    }
}
