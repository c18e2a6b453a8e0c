using System;
using System.Threading.Tasks;
using LanvaNo.Types.Circulation;

namespace LanvaNo.ViewModel.Bridge
{
    /// <summary>
    /// Where a circulation hands each member's mail to the mail send path. The mail layer plugs its
    /// send path in through SendPath; until then no mail can go out and each send fails.
    /// </summary>
    public partial class MailCirculationManager
    {
        public Func<CirculationMail, Task> SendPath { get; set; }

        public Task SendAsync(CirculationMail mail)
        {
            if (SendPath == null)
                throw new InvalidOperationException("No mail send path is available.");
            return SendPath(mail);
        }
    }
}
