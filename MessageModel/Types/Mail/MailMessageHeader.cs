using System;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// What a mail list shows of a message: its id, subject, sender, when it arrived, whether it
    /// was read and whether it has attachments.
    /// </summary>
    public class MailMessageHeader
    {
        public string Sid { get; set; }

        public string Subject { get; set; }

        public MailAddress From { get; set; } = new MailAddress();

        public DateTime? ReceivedDate { get; set; }

        public bool Read { get; set; }

        public bool HasAttachments { get; set; }
    }
}
