namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// Where a group of calendars comes from: this program, a connected cloud account (Gmail,
    /// iCloud, Outlook) or subscribed calendar feeds.
    /// </summary>
    public enum ScheduleGroupType
    {
        Connected,
        Gmail,
        ICloud,
        OutLook,
        Subscription,
    }
}
