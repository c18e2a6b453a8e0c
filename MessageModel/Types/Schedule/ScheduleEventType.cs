namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// Whether an event happens once or repeats by a recurrence rule.
    /// </summary>
    public enum ScheduleEventType
    {
        Normal,
        Recurring,
    }
}
