using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The message's members that the account tree's drop calls.</summary>
    public partial class MailMessageVM
    {
        public MailAccountVM AccountVM => Folder.Account;

        /// <summary>The messages ready to be moved or copied: an IMAP message needs only its folder and UID, so all are.</summary>
        public static Task<List<MailMessageVM>> EnsureLoadedAsync(object owner, List<MailMessageVM> mails, bool includeBody) => Task.FromResult(mails);
    }
}
