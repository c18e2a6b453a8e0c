namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The mail display page: threads, how the mail and project lists share the screen with the
    /// viewer, and how long a notification stays (1 to 300 seconds).
    /// </summary>
    public partial class UIOption
    {
        public bool ShowMessageAsThread { get; set; } = true;

        public bool ShowProjectMessageAsThread { get; set; } = true;

        public bool ShowThreadCount { get; set; } = true;

        public LayoutOption MailLayoutOption { get; set; } = LayoutOption.Split_Vertical;

        public LayoutOption ProjectLayoutOption { get; set; } = LayoutOption.Split_Vertical;

        public int NotificationDurationSeconds { get; set; } = 5;
    }
}
