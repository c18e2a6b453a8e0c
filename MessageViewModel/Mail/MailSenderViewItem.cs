namespace LanvaNo.ViewModel.Mail
{
    /// <summary>An account the send window offers as the sender (the From choice).</summary>
    public class MailSenderViewItem
    {
        public MailSenderViewItem(MailAccountVM accountVM)
        {
            AccountVM = accountVM;
        }

        public MailAccountVM AccountVM { get; }

        public string EmailAddress => AccountVM.MailAccount.EmailAddress;

        public string DisplayName => AccountVM.MailAccount.DisplayName;

        public override string ToString() => EmailAddress;
    }
}
