using LanvaNo.Types.Mail;
using System.Collections.Generic;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The message's members that the mail tab's jobs call.</summary>
    public partial class MailMessageVM
    {
        public MailAccountVM GetOwnerAccountVM() => Folder.Account;

        public IEnumerable<MailLabel> AllLabels => Labels;

        /// <summary>The sender's address.</summary>
        public string EmailAddress => FromEmailAddress;

        /// <summary>The task state that a label completes (8: done).</summary>
        public int AutoCompleteAsTaskStatus { get; set; }
    }
}
