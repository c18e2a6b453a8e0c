using LanvaNo.Types.Card;
using MailKit;
using MailKit.Search;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The mail's part for the main window: the message that a card of the mail analysis was read from.</summary>
    public partial class MailVM
    {
        /// <summary>
        /// The card's mail: its account's message with that Message-ID, or, for a mail that had
        /// none, the message that the analysis named by its folder and sid ("INBOX/12"); null when
        /// the account no longer holds it.
        /// </summary>
        public async Task<MailMessageVM> FindCardMailAsync(CardMailInfo mail)
        {
            var account = MailAccounts.FirstOrDefault(a => a.Sid == mail?.AccountSid);
            if (account == null || string.IsNullOrEmpty(mail.MessageId))
                return null;
            var slash = mail.MessageId.LastIndexOf('/');
            var named = slash > 0 ? account.GetMailFolderByPath(mail.MessageId[..slash]) : null;
            var found = named != null && uint.TryParse(mail.MessageId[(slash + 1)..], out var uid)
                ? await MailService.Instance.FindMessageAsync(account.MailAccount, new[] { named.FullName }, SearchQuery.Uids(new[] { new UniqueId(uid) }))
                : await MailService.Instance.FindMessageAsync(account.MailAccount,
                    account.GetAllMailFolders().Where(folder => folder.Folder.ItemUsable).Select(folder => folder.FullName), SearchQuery.HeaderContains("Message-ID", mail.MessageId));
            return found is { } hit ? new MailMessageVM(hit.Header, account.GetMailFolderByPath(hit.Folder)) : null;
        }
    }
}
