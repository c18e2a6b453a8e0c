using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LanvaNo
{
    /// <summary>What the message view asks of the program: the owner of its dialogs, the mail accounts.</summary>
    public partial class App
    {
        /// <summary>Where a dialog opens: over the program's active window.</summary>
        public static WindowPosition GetDialogOwner(WindowStartupLocation location)
            => (Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive) ?? Current?.MainWindow).ToWindowPosition(location);

        /// <summary>The registered mail accounts.</summary>
        public static List<MailAccount> OnlineMailAccounts => MailStore.Active.Accounts.ToList();
    }
}
