using System;
using System.Collections.Generic;
using LanvaNo.Types.Mail;
using System.Threading.Tasks;
using LanvaNo.Types.Circulation;

namespace LanvaNo.ViewModel.Bridge
{
    /// <summary>
    /// Where a circulation hands each member's mail to the mail send path, and reads the members'
    /// replies. The mail layer plugs its send path in through SendPath (until then no mail can go
    /// out and each send fails) and its reading of replies through ReplyPath (until then there are none).
    /// </summary>
    public partial class MailCirculationManager
    {
        public Func<CirculationMail, Task> SendPath { get; set; }

        public Func<Types.Circulation.Circulation, Task<List<MailMessageHeader>>> ReplyPath { get; set; }

        /// <summary>The members' replies to the circulation, the oldest first; none while its "Receive replies" switch is off.</summary>
        public async Task<List<MailMessageHeader>> GetRepliesAsync(Types.Circulation.Circulation circulation)
            => ReplyPath == null || !circulation.IsAutoReceiveMail ? new List<MailMessageHeader>() : await ReplyPath(circulation);

        public Task SendAsync(CirculationMail mail)
        {
            if (SendPath == null)
                throw new InvalidOperationException("No mail send path is available.");
            return SendPath(mail);
        }
    }
}
