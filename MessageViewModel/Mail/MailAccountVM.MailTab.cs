using LanvaNo.Types.Mail;
using System.Collections.Generic;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account's members that the mail tab's moves call.</summary>
    public partial class MailAccountVM
    {
        public MailFolderVM GetSpamFolder() => GetFolder(MailFolderType.Junk);

        public bool IsInFolder(MailMessageVM message) => message.Folder?.Account == this;

        public IEnumerable<MailFolderVM> GetAllMailFolders() => Descendants();
    }
}
