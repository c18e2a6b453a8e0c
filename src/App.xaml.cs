using Jaldevo.App.Web;
using LanvaNo.Dialogs;
using LanvaNo.ViewModel;
using LanvaNo.Windows;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo
{
    /// <summary>
    /// The program's start: the view model factory builds the portal, and the user signs in.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance => (App)Current;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            startArgument = StartArgument.Parse(e.Args);
            SignInAndShowMainWindow(canSignInAuto: true);
        }

        /// <summary>The user signs in, then the main window opens; without a sign-in the program ends.</summary>
        private void SignInAndShowMainWindow(bool canSignInAuto)
        {
            var portalVM = MessageLauncher.ViewModelFactory.GetInstance().CreatePortalVM();

            // A single sign-on's token on the command line signs in once the window shows.
            var token = startArgument?.Kind == StartArgumentKind.SignInToken ? startArgument.Value : null;
            var signInWindow = new SignInWindow(portalVM.SignInVM, null, null, canSignInAuto && token == null);
            if (token != null)
                signInWindow.ContentRendered += async (sender, e) => await signInWindow.SignInByToken(token);
            signInWindow.ShowDialog();

            // Without a sign-in the program ends.
            if (!portalVM.SignInVM.IsSignedIn)
            {
                Shutdown();
                return;
            }

            // The server's feeds start once the user is signed in.
            PageImageLoader.GetInstance().Start();
            _ = Jaldevo.App.SettingsManager.Setting.RefreshAsync();

            ShowMainWindow(portalVM);
        }

        /// <summary>
        /// An error that reaches the UI thread is shown and the program goes on: a refused sign-in
        /// or a failed server request as a message, anything else as a crash report.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is SignInException || e.Exception is WebClientException || e.Exception is HttpRequestException)
                MessageBox.Show(e.Exception.Message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            else
                new MessageCrashReportDialog().ShowReport(e.Exception);
            e.Handled = true;
        }
    }
}
