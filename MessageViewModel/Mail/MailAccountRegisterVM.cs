using LanvaNo.Types.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
        public bool IsManualAccountEnabled => !isSubmitting;

        private bool isSubmitting;

        /// <summary>What the window shows while a submit runs.</summary>
        public string ProgressText { get => progressText; private set => SetProperty(ref progressText, value); }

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
                // Copies: the form's edits reach the account only when the window is confirmed.
                IncomingServer = account.IncomingServer.Clone(),
                OutgoingServer = account.OutgoingServer.Clone(),
                UseSmtpAuthentication = account.UseSmtpAuthentication,
                UseCustomOption = account.UseCustomOption,
                IsNew = account.IsNew,
            };
            RaisePropertyChanged(nameof(MailAccount));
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
            isSubmitting = true;
            try
            {
                MailAccount.EmailAddress = MailAccount.EmailAddress?.Trim();
                MailAccount.Type = MailAccountType.Imap;
                await MailService.Instance.TestAccountAsync(MailAccount);
                Registered?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                return false;
            }
            finally
            {
                isSubmitting = false;
                ProgressText = null;
            }
        }

        /// <summary>Raised when a submit has signed in to the account's servers: the window goes on to its last pages.</summary>
        public event EventHandler Registered;

        /// <summary>The account that the manual page edits.</summary>
        public MailAccount ManualAccount => MailAccount;

        /// <summary>The servers of the accounts already kept, offered on the manual page.</summary>
        public IReadOnlyList<MailAccountSetting> AllMailAccountSettings { get; private set; } = Array.Empty<MailAccountSetting>();

        private MailAccountSetting selectedManualMailAccountSetting;

        /// <summary>Picking a known server puts it in as the incoming server.</summary>
        public MailAccountSetting SelectedManualMailAccountSetting
        {
            get => selectedManualMailAccountSetting;
            set
            {
                if (!SetProperty(ref selectedManualMailAccountSetting, value) || value == null)
                    return;
                MailAccount.IncomingServer.Host = value.Server;
                MailAccount.IncomingServer.Port = value.Port;
                MailAccount.IncomingServer.SslMode = value.EncryptType;
            }
        }

        /// <summary>The incoming hosts of the accounts already kept, for the shared and group mailbox pages.</summary>
        public List<string> HostCollection { get => hostCollection; private set => SetProperty(ref hostCollection, value); }

        private List<string> hostCollection = new List<string>();

        /// <summary>A data file to read mail from; none here, the account's mail stays on its server.</summary>
        public string MailDirectory { get; set; }

        /// <summary>Whether the import period page is skipped: an IMAP account's mail is read whole from its server.</summary>
        public bool IsDisableOnlyAllImport { get; private set; }

        public bool HasMailSettings => !string.IsNullOrEmpty(MailAccount.IncomingServer.Host);

        public bool IsImapProtocol => MailAccount.Type == MailAccountType.Imap;

        public Task InitializeUI()
        {
            AllMailAccountSettings = MailStore.Active.Accounts
                .SelectMany(account => new[] { account.IncomingServer, account.OutgoingServer })
                .Where(server => !string.IsNullOrEmpty(server.Host))
                .Select(server => new MailAccountSetting { Server = server.Host, Port = server.Port, EncryptType = server.SslMode })
                .GroupBy(setting => setting.ToString()).Select(group => group.First()).ToList();
            return Task.CompletedTask;
        }

        public Task LoadImapSettingsAsync()
        {
            MailAccount.Type = MailAccountType.Imap;
            return Task.CompletedTask;
        }

        public void LoadHostCollection() => HostCollection = MailStore.Active.Accounts
            .Select(account => account.IncomingServer.Host).Where(host => !string.IsNullOrEmpty(host)).Distinct().ToList();

        public void ResetState()
        {
            ErrorMessage = null;
            ProgressText = null;
        }

        public void InitMs365Group() => MailAccount.Type = MailAccountType.GroupMailbox;

        /// <summary>Signs the account in at its provider; null with the reason in ErrorMessage when refused.</summary>
        public async Task<string> AcquireToken(CancellationToken cancellationToken = default)
        {
            try
            {
                return await MailService.Instance.SignInAsync(MailAccount.Type, MailAccount.EmailAddress, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                ErrorMessage = exception.Message;
                return null;
            }
            finally
            {
                ProgressText = null;
            }
        }

        /// <summary>Puts the provider's token in as the account's password on the manual page.</summary>
        public Task SetCredentialToCard(string token)
        {
            if (token != null)
                MailAccount.Password = token;
            return Task.CompletedTask;
        }

        public Task GetMs365Token() => AcquireToken();

        public async void CreateMailAccount() => await AccountRegisterSubmitManual();

        public Task AuthorizeAsync(string email, CancellationToken cancellationToken) => AuthorizeAsync(MailAccountType.Gmail, email, cancellationToken);

        public Task AuthorizeExchangeAsync(string email, CancellationToken cancellationToken) => AuthorizeAsync(MailAccountType.Exchange, email, cancellationToken);

        public Task AuthorizeOutlookAsync(string email, CancellationToken cancellationToken) => AuthorizeAsync(MailAccountType.Outlook, email, cancellationToken);

        private async Task AuthorizeAsync(MailAccountType type, string email, CancellationToken cancellationToken)
        {
            MailAccount.Type = type;
            if (!string.IsNullOrEmpty(email))
                MailAccount.EmailAddress = email.Trim();
            await SetCredentialToCard(await AcquireToken(cancellationToken));
        }

        public Task AddSharedMailbox() => AuthorizeAsync(MailAccountType.Exchange, MailAccount.EmailAddress, default);

        public Task AccountRegisterSubmitOrigin() => AuthorizeAsync(MailAccountType.GroupMailbox, MailAccount.EmailAddress, default);

        public Task AccountRegisterSubmitMock() => AccountRegisterSubmitManual();

        public Task SettingCheckAndSaveAsync() => AccountRegisterSubmitManual();

        public void ExsistAllImportAccountOrNot() => IsDisableOnlyAllImport = MailAccount.Type == MailAccountType.Imap;

        /// <summary>An IMAP account's mail is read from its server, so there is no period to keep.</summary>
        public void ApplyImportPeriod() { }

        /// <summary>No data file is read: MailDirectory stays empty.</summary>
        public void LoadUserMail() { }
    }
}
