/*
 * Sets up the window's web UI bridge when the window is initialized and, in edit mode, opens the
 * setup page that matches the stored account's type. Exchange and Outlook authorization each show
 * their own loading splash while the view model authorizes the entered address with the shared
 * cancellation token. OnWebProcessCompleted starts the OAuth browser's WebView2 core once, and
 * clears its flag if startup fails so a later call can try again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using LanvaNo.Types.Mail;
using MailAccountPermission = LanvaNo.Types.Mail.MailAccountPermission;
using MailAccountType = LanvaNo.Types.Mail.MailAccountType;

namespace LanvaNo.Windows.Mail
{
    public partial class MailAccountRegisterWindow
    {
        #region event

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:비동기 메서드는 \"void\"를 반환해서는 안 됩니다.",
            Justification = "<보류 중>")]
        private async void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The web UI is defined, given this window as process manager and registered before
            // any awaited account loading begins.
            var webui = WebView2CustomWebUICreator.Create();
            webui.DefineObject("mailResourceHandler");
            webui.SetWebProcessManager(this);
            WebView2CustomWebUICreator.Register(webui);

            if (viewModel.IsEditMode)
                await SetMailAccountAsync(viewModel.MailAccount);
        }

        #endregion event

        #region IAuthenticateManager

        public async Task AuthorizeExchangeAsync()
        {
            exchangeLoadingDecorator.IsSplashScreenShown = true;
            {
                try
                {
                    await viewModel.AuthorizeExchangeAsync(teExchangeEmail.Text, authorizationCancellation.Token);

                    // The window may have been disposed during the await, so this skips navigating
                    // or setting DialogResult on it.
                    if (IsDisposed)
                        return;

                    // Only a Manager permission continues to the option page; any other permission
                    // closes the dialog with a true result.
                    if (viewModel.MailAccount.AccountPermission is MailAccountPermission.Manager)
                        NavigateMailAccountOptionPage();

                    else
                        DialogResult = true;
                }

                finally
                {
                    // The splash is hidden whether authorization finishes or throws.
                    exchangeLoadingDecorator.IsSplashScreenShown = false;
                }
            }
        }

        public async Task AuthorizeOutlookAsync()
        {
            outlookLoadingDecorator.IsSplashScreenShown = true;
            {
                try
                {
                    await viewModel.AuthorizeOutlookAsync(teOutlookEmail.Text, authorizationCancellation.Token);

                    if (IsDisposed)
                        return;

                    // Unlike Exchange, Outlook goes to the option page whatever the account's
                    // permission.
                    NavigateMailAccountOptionPage();
                }

                finally
                {
                    outlookLoadingDecorator.IsSplashScreenShown = false;
                }
            }
        }

        #endregion IAuthenticateManager

        #region IWebProcessManager

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:비동기 메서드는 \"void\"를 반환해서는 안 됩니다.",
            Justification = "<보류 중>")]
        public async void OnWebProcessCompleted()
        {
            // The flag is set before the await, so a second call made while initialization is
            // still running returns at once.
            if (isWebBrowserInitializeStarted)
                return;

            isWebBrowserInitializeStarted = true;
            try
            {
                await oauthWebBrowser.EnsureCoreWebView2Async();
            }
            catch
            {
                // Resetting the flag before rethrowing lets a later completion retry; the
                // exception then escapes this async void method.
                isWebBrowserInitializeStarted = false;
                throw;
            }
        }

        #endregion IWebProcessManager

        #region Method

        private async Task SetMailAccountAsync(Types.Mail.MailAccount account)
        {
            // A new account starts at address selection instead of a type-specific page.
            if (account.IsNew)
            {
                await NavigateSelectMailAddressPageAsync();
                return;
            }

            switch (account.Type)
            {
                // POP setup takes no address, while IMAP, Exchange and Outlook are given the
                // stored mail address.
                case MailAccountType.Pop:
                    await SetPopAccountAsync();
                    break;

                case MailAccountType.Imap:
                    await SetImapAccountAsync(account.MailAddress);
                    break;

                case MailAccountType.Exchange:
                    await SetExchangeNetAccountAsync(account.MailAddress);
                    break;

                case MailAccountType.Outlook:
                    await SetOutlookNetAccountAsync(account.MailAddress);
                    break;

                // Any other account type loads no page.
                default:
                    return;
            }
        }

        #endregion Method
    }
}
