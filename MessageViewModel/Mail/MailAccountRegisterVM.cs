using LanvaNo.Types.Mail;
using System;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The register window's account: the address, password and servers typed in its manual
    /// page, and the submit that signs in to both servers before the account is handed back. A
    /// refused sign-in leaves the server's message in ErrorMessage.
    /// </summary>
    public class MailAccountRegisterVM : ViewModelBase
    {
        private string progressText;
        private string errorMessage;
        private string oauthVerificationUrl;

        public MailAccount MailAccount { get; private set; } = new MailAccount();

        /// <summary>The account being signed in to again, or null for a new registration.</summary>
        public MailAccount ReconnectAccount { get; private set; }

        public bool IsReconnectMode => ReconnectAccount != null;

        public bool IsEditMode => IsReconnectMode;

        /// <summary>Whether the manual page may submit: not while a submit runs.</summary>
        public bool IsManualAccountEnabled => progressText == null;

        /// <summary>What the window shows while a submit runs.</summary>
        public string ProgressText { get => progressText; private set { SetProperty(ref progressText, value); RaisePropertyChanged(nameof(IsManualAccountEnabled)); } }

        /// <summary>The provider's sign-in page that the Gmail sign-in window shows.</summary>
        public string OAuthVerificationUrl { get => oauthVerificationUrl; set => SetProperty(ref oauthVerificationUrl, value); }

        public string ErrorMessage { get => errorMessage; private set => SetProperty(ref errorMessage, value); }

        /// <summary>Primes the window to sign in to an account again: the new account takes its id and settings.</summary>
        public void SetReconnectAccount(MailAccount account)
        {
            ReconnectAccount = account;
            MailAccount = new MailAccount
            {
                Sid = account.Sid,
                EmailAddress = account.EmailAddress,
                DisplayName = account.DisplayName,
                Type = account.Type,
                IncomingServer = account.IncomingServer,
                OutgoingServer = account.OutgoingServer,
                UseSmtpAuthentication = account.UseSmtpAuthentication,
                UseCustomOption = account.UseCustomOption,
            };
        }

        public void InitializeMailAccount(MailAccount account) => SetReconnectAccount(account);

        /// <summary>Starts a submit: clears the last error and shows the text.</summary>
        public Task InitSubmitTask(string text)
        {
            ErrorMessage = null;
            ProgressText = text;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Signs in to the account's IMAP and SMTP servers as typed; true when both accept it,
        /// else false with the server's message in ErrorMessage.
        /// </summary>
        public async Task<bool> AccountRegisterSubmitManual()
        {
            try
            {
                MailAccount.EmailAddress = MailAccount.EmailAddress?.Trim();
                MailAccount.Type = MailAccountType.Imap;
                await MailService.Instance.TestAccountAsync(MailAccount);
                return true;
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                return false;
            }
            finally
            {
                ProgressText = null;
            }
        }
    }
}
