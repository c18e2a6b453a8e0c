/*
 * Gives the account's Sid as its user id.
 */
namespace LanvaNo.ViewModel.Mail
{
    public partial class MailAccountVM
    {
        public string UserId => MailAccount.Sid;
    }
}
