
namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The send window's names for the account that owns a message (a reply goes out from it).</summary>
    public partial class MailMessageVM
    {
        public string OwnerUserId => Folder.Account.MailAccount.Sid;

        public MailAccountVM MailAccountVM => Folder.Account;
    }
}
