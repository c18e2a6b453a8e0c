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
            var manager = ViewModelSource.GetMasterViewModel<MmaManagerVM>()?.Manager;
            if (manager == null)
                return false;
            if (saveIfApplied && !manager.AccountSids.Contains(MailAccount.Sid))
                manager.AccountSids.Add(MailAccount.Sid);
            var option = OptionStore.Load<MmaAccountOption>(MmaManagerVM.AccountOptionName);
            if (saveIfApplied && !option.AnalyzedAccounts.Contains(MailAccount.Sid))
            {
                option.AnalyzedAccounts.Add(MailAccount.Sid);
                OptionStore.Save(MmaManagerVM.AccountOptionName, option);
            }
            foreach (var mail in await ReadMmaMailsAsync(folders))
                await manager.AddMailAsync(mail);
            return await manager.StartAnalysisAsync();
        }

        /// <summary>The messages of the chosen folders (full names), read from the IMAP server as the analysis takes them.</summary>
        public async Task<List<MmaMail>> ReadMmaMailsAsync(IEnumerable<string> folders)
        {
            var mails = new List<MmaMail>();
            foreach (var folder in folders.Select(GetMailFolderByPath).Where(folder => folder != null))
            {
                foreach (var header in await MailService.Instance.GetMessagesAsync(MailAccount, folder.FullName))
                {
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
