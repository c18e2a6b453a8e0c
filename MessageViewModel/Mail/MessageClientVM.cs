using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The mail client's view model: the mail accounts that the program works with.
    /// </summary>
    public class MessageClientVM : ViewModelBase
    {
        /// <summary>The running program's mail client; the mail part sets it when it starts.</summary>
        public static MessageClientVM Current { get; set; }

        public ObservableCollection<MailAccountVM> MailAccounts { get; } = new ObservableCollection<MailAccountVM>();

        /// <summary>
        /// The mail accounts for a window of the program, the default account first. The program
        /// has one mail client, so every owner gets the same accounts; none while no client is set.
        /// </summary>
        public static IEnumerable<MailAccountVM> GetDefaultMailAccount(object owner)
        {
            return Current?.MailAccounts.OrderByDescending(account => account.IsDefault).ToList() ?? new List<MailAccountVM>();
        }
    }
}
