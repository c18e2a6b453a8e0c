namespace LanvaNo.Types.Option
{
    /// <summary>The account page's values of one mail account, kept by its address.</summary>
    public class MailAccountOption
    {
        public int PollingIntervalMinutes { get; set; } = 5;

        public bool AutoSaveContact { get; set; }

        public bool ShowMailNotification { get; set; } = true;
    }
}
