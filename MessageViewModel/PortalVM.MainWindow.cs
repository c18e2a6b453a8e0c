using System;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>What the main window asks of its view model: the tabs' view models and the session.</summary>
    public partial class PortalVM : IDisposable
    {
        private readonly IViewModelFactory factory;

        public Mail.MailVM MailVM => factory.MailVM;

        public Project.ProjectVM ProjectVM => factory.ProjectVM;

        /// <summary>Ends the signed-in session: the window is gone.</summary>
        public void Dispose() => SignInVM.SignOut();

        /// <summary>Signs the user out.</summary>
        public Task SignOut()
        {
            SignInVM.SignOut();
            return Task.CompletedTask;
        }

        /// <summary>Drops the session and the password, so that the user signs in again by hand.</summary>
        public void ClearLastLoginInformation()
        {
            SignInVM.SignOut();
            SignInVM.Password = null;
        }

        /// <summary>Shows an error and sends its report; the program sets how (the crash report dialog).</summary>
        public static Action<Exception> ErrorReporter { get; set; }

        public void ShowErrorMessageAndLogSend(Exception exception) => ErrorReporter?.Invoke(exception);

        /// <summary>Reads the mail accounts' folders; then the mail counts as loaded (the options window waits for it).</summary>
        public async Task LoadMailAsync()
        {
            await MailVM.LoadAsync();
            MailVM.IsLoaded = true;
        }

        /// <summary>After a new sign-in, the mail accounts' folders are read again.</summary>
        public void RefreshAfterSignIn() => _ = MailVM?.LoadAsync();
    }
}
