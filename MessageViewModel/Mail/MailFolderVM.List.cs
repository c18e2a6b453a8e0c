using System;

namespace LanvaNo.ViewModel.Mail
{
    public partial class MailFolderVM
    {
        /// <summary>Raised before a message of the list is swapped for a new instance (old, new), so the list keeps its place.</summary>
        public event EventHandler<ValueTuple<MailMessageVM, MailMessageVM>> ThreadMessageReplacing;
    }
}
