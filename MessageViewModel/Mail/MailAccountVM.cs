using System.Net.Mail;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A mail account of the program.
    /// </summary>
    public class MailAccountVM : ViewModelBase
    {
        private MailAddress accountEmailAddress;
        private bool isDefault;

        /// <summary>The account's own mail address.</summary>
        public MailAddress AccountEmailAddress { get => accountEmailAddress; set => SetProperty(ref accountEmailAddress, value); }

        /// <summary>Whether mails go out from this account unless the user picks another.</summary>
        public bool IsDefault { get => isDefault; set => SetProperty(ref isDefault, value); }
    }
}
