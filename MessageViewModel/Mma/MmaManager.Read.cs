using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.ViewModel.Mma
{
    public partial class MmaManager
    {
        /// <summary>The mail of the account that waits for the analysis under the message id; null when none does.</summary>
        public MmaMail FindPendingMail(string accountSid, string messageId)
            => pending.FirstOrDefault(m => m.AccountSid == accountSid && m.MessageId == messageId);

        /// <summary>The mails of the account that wait for the analysis.</summary>
        public List<MmaMail> FindPendingMails(string accountSid)
            => pending.Where(m => m.AccountSid == accountSid).ToList();
    }
}
