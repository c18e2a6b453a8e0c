using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.BackgroundTask;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.ViewModel.Mail.MailTask
{
    /// <summary>
    /// Deleting a folder's messages as a background task: all of them without filters, else those
    /// that meet every filter (as a rule's conditions are met).
    /// </summary>
    public class MailDeleteTaskVM : BackgroundTaskVM
    {
        public MailDeleteTaskVM(MailAccountVM accountVM, MailFolderVM folderVM, List<MailFilter> mailFilterList)
            : base(folderVM.Name, async progress =>
            {
                if (mailFilterList == null || mailFilterList.Count == 0)
                {
                    await folderVM.EmptyAsync();
                    return string.Empty;
                }
                var matched = await MailRuleEngine.MatchAsync(accountVM, new MailRule { Filters = mailFilterList }, folderVM, await folderVM.GetMessagesAsync());
                await MailService.Instance.DeleteMessagesAsync(accountVM.MailAccount, folderVM.FullName, matched.Select(message => message.Sid));
                return string.Empty;
            })
        {
        }
    }
}
