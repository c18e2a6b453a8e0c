using LanvaNo.Types;
using LanvaNo.Types.Mail;
using MailKit;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// What the options' account page asks of an account: its state, the migrations it offers and
    /// its compaction.
    /// </summary>
    public partial class MailAccountVM
    {
        /// <summary>What went wrong when the account last reached its servers; None when nothing did.</summary>
        public NodeStatus State => Status.Status;

        /// <summary>Graph's sign-in can't be reached from this program (MailService.SignInAsync refuses), so no account moves to it.</summary>
        public bool CanMigrateToGraph => false;

        /// <summary>An account on a provider's sign-in moves to IMAP; an IMAP or POP account has its own servers already.</summary>
        public bool CanMigrateToImap => MailAccount.Type != MailAccountType.Imap && MailAccount.Type != MailAccountType.Pop;

        /// <summary>Removes the messages marked as deleted from each of the account's folders on its server.</summary>
        public async Task AccountCompaction()
        {
            using var client = await MailService.Instance.ConnectImapAsync(MailAccount);
            foreach (var folderVM in Descendants().ToList())
            {
                var folder = await client.GetFolderAsync(folderVM.FullName);
                await folder.OpenAsync(FolderAccess.ReadWrite);
                await folder.ExpungeAsync();
                await folder.CloseAsync();
            }
            await client.DisconnectAsync(true);
        }
    }
}
