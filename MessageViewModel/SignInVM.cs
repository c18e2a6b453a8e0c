using LanvaNo.Core;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The sign-in window's view model: a personal account signs in with its ID and password, an
    /// organization through its single sign-on page, whose token comes back to SignIn.
    /// </summary>
    public partial class SignInVM : ViewModelBase
    {
        private readonly IViewModelFactory factory;
        private string userId;
        private string password;
        private bool isSaveId;
        private bool isSavePassword;
        private bool isSignInAuto;
        private bool isOrganization;
        private string domain;
        private bool isSignInAutoSso;
        private bool isBusy;
        private bool isSignedIn;

        public SignInVM(IViewModelFactory factory)
        {
            this.factory = factory;
        }

        public string UserId { get => userId; set => SetProperty(ref userId, value); }
        public string Password { get => password; set => SetProperty(ref password, value); }
        public bool IsSaveId { get => isSaveId; set => SetProperty(ref isSaveId, value); }
        public bool IsSavePassword { get => isSavePassword; set => SetProperty(ref isSavePassword, value); }
        public bool IsSignInAuto { get => isSignInAuto; set => SetProperty(ref isSignInAuto, value); }
        public string Domain { get => domain; set => SetProperty(ref domain, value); }
        public bool IsSignInAutoSso { get => isSignInAutoSso; set => SetProperty(ref isSignInAutoSso, value); }
        public bool IsBusy { get => isBusy; private set => SetProperty(ref isBusy, value); }
        public bool IsSignedIn { get => isSignedIn; private set => SetProperty(ref isSignedIn, value); }

        /// <summary>True once a sign-in has succeeded since the program started.</summary>
        public bool IsEverSignedIn { get; private set; }

        /// <summary>Personal and Organization are the two tabs: one of them is always selected.</summary>
        public bool IsOrganization
        {
            get => isOrganization;
            set
            {
                if (SetProperty(ref isOrganization, value))
                    RaisePropertyChanged(nameof(IsPersonal));
            }
        }

        public bool IsPersonal
        {
            get => !IsOrganization;
            set => IsOrganization = !value;
        }

        /// <summary>Fills the fields with what the last sign-in saved.</summary>
        public void InitializeData()
        {
            var profile = UserProfile.Active;
            IsSaveId = profile.IsSaveId;
            IsSavePassword = profile.IsSavePassword;
            IsSignInAuto = profile.IsSignInAuto;
            IsOrganization = profile.IsOrganization;
            Domain = profile.Domain;
            IsSignInAutoSso = profile.IsSignInAutoSso;
            UserId = profile.IsSaveId ? profile.SavedUserId : null;
            Password = profile.IsSavePassword && !string.IsNullOrEmpty(profile.SavedPassword)
                ? Encoding.UTF8.GetString(SecurityHelper.DecryptBytes(Convert.FromBase64String(profile.SavedPassword), Encoding.UTF8.GetBytes(UserId ?? string.Empty)))
                : null;
        }

        public void SetUserInfo(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Signs in with what was saved when automatic sign-in is on. A failure leaves the window
        /// open for the user to sign in by hand.
        /// </summary>
        public async Task SignInAuto()
        {
            if (IsOrganization)
            {
                if (IsSignInAutoSso)
                    SignInOrganization();
                return;
            }

            if (!IsSignInAuto || string.IsNullOrWhiteSpace(UserId) || string.IsNullOrEmpty(Password))
                return;

            try
            {
                await SignIn();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Automatic sign-in failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Signs in with the token of a single sign-on, or else with the ID and password, which
        /// must both be given.
        /// </summary>
        public async Task SignIn(string tokenInfo = null)
        {
            if (tokenInfo == null && string.IsNullOrWhiteSpace(UserId))
                throw new SignInException("Enter your ID.");
            if (tokenInfo == null && string.IsNullOrEmpty(Password))
                throw new SignInException("Enter your password.");

            IsBusy = true;
            try
            {
                var result = tokenInfo == null
                    ? await factory.AuthManager.SignInAsync(UserId.Trim(), Password)
                    : await factory.AuthManager.SignInByTokenAsync(tokenInfo);
                UserId = result.UserId;
                IsSignedIn = true;
                IsEverSignedIn = true;
                await Contacts.ContactManager.Instance.LoadAfterSignInAsync();
                SignedIn?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Opens the organization's sign-on page; its token comes back to SignIn.</summary>
        public async void SignInOrganization()
        {
            if (string.IsNullOrWhiteSpace(Domain))
                throw new SignInException("Enter your organization's domain.");

            var url = await factory.AuthManager.GetOrganizationSignInUrlAsync(Domain.Trim());
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>Keeps the ID, the password and the choices as the check boxes say.</summary>
        public void SaveSignInInfo()
        {
            var profile = UserProfile.Active;
            profile.IsSaveId = IsSaveId;
            profile.IsSavePassword = IsSavePassword;
            profile.IsSignInAuto = IsSignInAuto;
            profile.IsOrganization = IsOrganization;
            profile.Domain = Domain;
            profile.IsSignInAutoSso = IsSignInAutoSso;
            profile.SavedUserId = IsSaveId ? UserId : null;
            profile.SavedPassword = IsSaveId && IsSavePassword && !string.IsNullOrEmpty(Password)
                ? Convert.ToBase64String(SecurityHelper.EncryptBytes(Encoding.UTF8.GetBytes(Password), Encoding.UTF8.GetBytes(UserId)))
                : null;
            profile.Save();
        }
    }

    public class SignInException : Exception
    {
        public SignInException(string message) : base(message) { }
    }
}
