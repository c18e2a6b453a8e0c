namespace LanvaNo.Types.Schedule
{
    /// <summary>How often the subscribed calendars are fetched; each value is its number of minutes.</summary>
    public enum ScheduleSubscribeInterval
    {
        Minutes1 = 1,
        Minutes10 = 10,
        Minutes30 = 30,
        Minutes60 = 60,
        Days1 = 1440,
        Weeks1 = 10080,
    }
}
