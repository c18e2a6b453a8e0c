using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mma;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account applied to the mail analysis: the mails of its chosen folders go to the analysis.</summary>
    public partial class MailAccountVM
    {
        /// <summary>
        /// Hands the mails of the chosen folders (full names) to the analysis and starts it; with
        /// saveIfApplied the account stays one of the analysis accounts (the options' page keeps it). The analysis reads the
        /// mails only when the licence server allows it; otherwise they wait. False when the
        /// analysis didn't start.
        /// </summary>
        public async Task<bool> AppyExtensionToMmaIfLicensed(bool saveIfApplied, List<string> folders)
        {
            var analysis = ViewModelSource.GetMasterViewModel<MmaManagerVM>();
            if (analysis == null)
                return false;
            var manager = analysis.Manager;
            if (saveIfApplied && !manager.AccountSids.Contains(MailAccount.Sid))
                manager.AccountSids.Add(MailAccount.Sid);
            var option = OptionStore.Load<MmaAccountOption>(MmaManagerVM.AccountOptionName);
            if (saveIfApplied && !option.AnalyzedAccounts.Contains(MailAccount.Sid))
            {
                option.AnalyzedAccounts.Add(MailAccount.Sid);
                OptionStore.Save(MmaManagerVM.AccountOptionName, option);
            }
            await HandMailsToMmaAsync(manager, folders);
            // Through the view model, so that a refusal is heard (the tab, the promotion tab).
            return await analysis.StartAnalysisAsync();
        }

        /// <summary>The folders' mails (folder/Sid) handed to the analysis in this run: each goes once.</summary>
        private readonly HashSet<string> mmaHandedMails = new HashSet<string>();

        /// <summary>
        /// The mail of an analysis account (its INBOX's mails that were not handed in yet) goes to
        /// the analysis: at start, for the accounts that the options restore, and as new mail is
        /// received. An account that the analysis doesn't read hands in nothing.
        /// </summary>
        public async Task HandNewMailToMmaAsync()
        {
            var manager = ViewModelSource.GetMasterViewModel<MmaManagerVM>()?.Manager;
            if (manager != null && manager.AccountSids.Contains(MailAccount.Sid) && GetFolder(MailFolderType.Inbox) is MailFolderVM inbox)
                await HandMailsToMmaAsync(manager, new[] { inbox.FullName });
        }

        private async Task HandMailsToMmaAsync(MmaManager manager, IEnumerable<string> folders)
        {
            foreach (var mail in await ReadMmaMailsAsync(folders, mmaHandedMails))
                await manager.AddMailAsync(mail);
        }

        /// <summary>
        /// The messages of the chosen folders (full names), read from the IMAP server as the
        /// analysis takes them; with handed, only those (folder/Sid) not in it, which are added.
        /// </summary>
        public async Task<List<MmaMail>> ReadMmaMailsAsync(IEnumerable<string> folders, HashSet<string> handed = null)
        {
            var mails = new List<MmaMail>();
            foreach (var folder in folders.Select(GetMailFolderByPath).Where(folder => folder != null))
            {
                foreach (var header in await MailService.Instance.GetMessagesAsync(MailAccount, folder.FullName))
                {
                    if (handed != null && !handed.Add(folder.FullName + "/" + header.Sid))
                        continue;
                    var message = await MailService.Instance.GetMessageAsync(MailAccount, folder.FullName, header.Sid);
                    mails.Add(new MmaMail
                    {
                        MessageId = message.MessageId ?? folder.FullName + "/" + header.Sid,
                        AccountSid = MailAccount.Sid,
                        Subject = message.Subject,
                        Body = message.TextBody ?? message.HtmlBody,
                        Sender = header.From?.Email,
                        Date = message.Date.DateTime,
                    });
                }
            }
            return mails;
        }
    }
}
