namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// An event of a calendar.
    /// </summary>
    public class ScheduleEvent
    {
        public int Id { get; set; }

        public int CalendarId { get; set; }

        public string Title { get; set; }

        public bool IsAllDay { get; set; }

        public ScheduleEventType EventType { get; set; }
    }
}
