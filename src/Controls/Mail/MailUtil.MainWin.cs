using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mail
{
    internal static partial class MailUtil
    {
        /// <summary>
        /// A mail (or a circulation) can be sent only from a mail account that is switched on;
        /// without one the user is told so and false comes back.
        /// </summary>
        public static Task<bool> CanSendMailwithSyncDelete(Window owner)
        {
            var mailVM = MessageLauncher.ViewModelFactory.GetInstance().MailVM;
            if (mailVM.MailAccounts.Any(account => account.IsEnabled))
                return Task.FromResult(true);

            MessageBox.Show(owner, "There is no mail account to send from.", Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            return Task.FromResult(false);
        }
    }
}
