namespace LanvaNo.ViewModel.Mail
{
    /// <summary>What the options window reads of the mail view model.</summary>
    public partial class MailVM
    {
        /// <summary>True once the accounts and their folders are loaded.</summary>
        public bool IsLoaded { get; set; }
    }
}
