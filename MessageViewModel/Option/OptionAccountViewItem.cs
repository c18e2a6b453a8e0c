using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// One account of the options window's account page: the mail layer's account with the page's
    /// own values of it (<see cref="MailAccountOption"/>).
    /// </summary>
    public partial class OptionAccountViewItem : ViewModelBase
    {
        public OptionAccountViewItem(MailAccountVM accountVM, MailAccountOption option)
        {
            AccountVM = accountVM;
            Option = option;
        }

        public MailAccountVM AccountVM { get; }

        public MailAccountOption Option { get; }

        public string Sid => AccountVM.MailAccount.Sid;

        public string DisplayName => AccountVM.Name;

        public string MailFilePath
        {
            get => Option.MailFilePath;
            set
            {
                Option.MailFilePath = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The account windows (custom server options, IMAP test) work on the mail layer's account.</summary>
        public static implicit operator MailAccount(OptionAccountViewItem item) => item?.AccountVM.MailAccount;
    }
}
