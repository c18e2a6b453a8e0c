namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The account page's values of one mail account that the mail layer's account does not hold,
    /// kept by the account's id; its name, password and servers stay in the mail store.
    /// </summary>
    public class MailAccountOption
    {
        public uint PollingIntervalMinutes { get; set; } = 5;

        public bool AutoSaveContact { get; set; }

        public bool ShowMailNotification { get; set; } = true;

        /// <summary>The local file that the account's mail is kept in; empty for the default place.</summary>
        public string MailFilePath { get; set; }
    }
}
