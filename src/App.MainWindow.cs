using LanvaNo.ViewModel;
using LanvaNo.Windows;

namespace LanvaNo
{
    /// <summary>The main window of a signed-in user: the program runs while it is open.</summary>
    public partial class App
    {
        /// <summary>The main window that is open, or null before sign-in.</summary>
        public static MainWindow MainWindowInstance => global::LanvaNo.Windows.MainWindow.GetCurrentWindow();

        /// <summary>What the command line names, until the main window opens it.</summary>
        private StartArgument startArgument;

        private System.Action<string> sessionRefused;

        private void ShowMainWindow(PortalVM portalVM)
        {
            // The schedule tab opens the options through the mail view model's hook.
            ViewModel.Mail.MailVM.OptionWindowOpener = (mailVM, account, owner, page)
                => OptionWindow.ShowDialog(mailVM, account, owner as System.Windows.Window, (OptionPage)page);

            PortalVM.ErrorReporter = exception => new Dialogs.MessageCrashReportDialog().ShowReport(exception);

            // A session that the server refuses ends the sign-in; the window asks for a new one.
            Jaldevo.App.Web.WebClient.SessionRefused -= sessionRefused;
            sessionRefused = message => Dispatcher.BeginInvoke(() =>
            {
                if (portalVM.SignInVM.IsSignedIn)
                    portalVM.SignInVM.EndWithSessionError(message);
            });
            Jaldevo.App.Web.WebClient.SessionRefused += sessionRefused;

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

            // What the command line names opens once, in the first main window.
            var argument = startArgument;
            startArgument = null;
            if (argument != null)
                OpenStartArgument(window, argument);
        }

        /// <summary>What the command line names, opened in the window; a file that can't be opened is shown as a message.</summary>
        private static async void OpenStartArgument(MainWindow window, StartArgument argument)
        {
            try
            {
                await window.OpenStartArgumentAsync(argument);
            }
            catch (System.Exception exception)
            {
                System.Windows.MessageBox.Show(window, exception.Message, Jaldevo.App.LanvaNo.CommonCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }
}
