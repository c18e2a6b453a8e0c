using System.Collections.Generic;

namespace LanvaNo.Types.Mail
{
    public partial class MailStore
    {
        /// <summary>The memos kept on messages, by "account sid/folder full name/UID".</summary>
        public Dictionary<string, string> Memos { get; set; } = new Dictionary<string, string>();

        /// <summary>The answers given to invitations, by the same key.</summary>
        public Dictionary<string, string> ScheduleReplies { get; set; } = new Dictionary<string, string>();
    }
}
