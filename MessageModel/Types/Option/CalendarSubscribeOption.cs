namespace LanvaNo.Types.Option
{
    /// <summary>The calendar subscription page: how often subscribed calendars are fetched, in minutes.</summary>
    public class CalendarSubscribeOption
    {
        public Schedule.ScheduleSubscribeInterval SubscribeIntervalMinutes { get; set; } = Schedule.ScheduleSubscribeInterval.Minutes60;
    }
}
