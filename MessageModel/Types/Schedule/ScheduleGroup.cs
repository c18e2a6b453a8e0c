namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// A group of calendars; a cloud group carries the account's mail address.
    /// </summary>
    public class ScheduleGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ScheduleGroupType Type { get; set; }

        /// <summary>True for the group that new calendars go to.</summary>
        public bool IsDefaultGroup { get; set; }

        public string CloudEmail { get; set; }
    }
}
