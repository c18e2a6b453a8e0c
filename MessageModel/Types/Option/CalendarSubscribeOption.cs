namespace LanvaNo.Types.Option
{
    /// <summary>The calendar subscription page: how often subscribed calendars are fetched, in minutes.</summary>
    public class CalendarSubscribeOption
    {
        public int SubscribeIntervalMinutes { get; set; } = 60;
    }
}
