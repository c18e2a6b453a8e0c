using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail.MailTask;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The member that the mail tab's background tasks call.</summary>
    public partial class MailAccountVM
    {
        /// <summary>The task that deletes the folder's messages (those meeting the filters, when given).</summary>
        public MailDeleteTaskVM GetDeleteTaskVM(MailFolder mailFolder, List<MailFilter> mailFilterList) =>
            new MailDeleteTaskVM(this, Descendants().First(folder => folder.FullName == mailFolder.FullName), mailFilterList);
    }
}
