namespace LanvaNo.ViewModel.Mail
{
    public partial class MailMessageVM
    {
        /// <summary>Whether the message is read, as the mail list's rows bind it.</summary>
        public bool TargetIsRead => IsRead;

        /// <summary>Whether the message is starred, as the mail list's star column binds it.</summary>
        public bool TargetStarred => Flagged;
    }
}
