using Newtonsoft.Json;
using System.Collections.Generic;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A message's body as read from its server: the content (HTML where the message has it, else
    /// text), the charset it was decoded with, and its attachments.
    /// </summary>
    public class MailMessageBody
    {
        /// <summary>The sender and subject, where the body is quoted in a reply or forward.</summary>
        public string From { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public bool IsHtml { get; set; }

        public string Charset { get; set; }

        /// <summary>The invitation the message carries (its text/calendar part), null without one.</summary>
        public string CalendarText { get; set; }

        /// <summary>How the user answered the invitation, null before any answer.</summary>
        public string ReplyStatus { get; set; }

        /// <summary>Kept out of the page's answer: the page asks for an attachment by its index.</summary>
        [JsonIgnore]
        public IList<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();
    }
}
