using LanvaNo.ViewModel;
using LanvaNo.Windows;

namespace LanvaNo
{
    /// <summary>The main window of a signed-in user: the program runs while it is open.</summary>
    public partial class App
    {
        /// <summary>The main window that is open, or null before sign-in.</summary>
        public static MainWindow MainWindowInstance => Current?.MainWindow as MainWindow;

        private void ShowMainWindow(PortalVM portalVM)
        {
            // The schedule tab opens the options through the mail view model's hook.
            ViewModel.Mail.MailVM.OptionWindowOpener = (mailVM, account, owner, page)
                => OptionWindow.ShowDialog(mailVM, account, owner as System.Windows.Window, (OptionPage)page);

            var window = new MainWindow(portalVM);
            MainWindow = window;
            // The window ends the program when it closes (WindowsStore.Shutdown), except after a
            // sign-out: the sign-in window then opens again.
            window.Closed += (sender, e) =>
            {
                if (window.IsClosingForSignOut)
                    Dispatcher.BeginInvoke(() => SignInAndShowMainWindow(canSignInAuto: false));
            };
            window.Show();
        }
    }
}
