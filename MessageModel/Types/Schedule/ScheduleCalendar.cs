using System.Drawing;

namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// A calendar of a schedule group, with the colour its events are shown in.
    /// </summary>
    public class ScheduleCalendar
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Color Color { get; set; }

        /// <summary>Whether the calendar's events are shown.</summary>
        public bool IsVisible { get; set; }

        public bool IsReadOnly { get; set; }

        public int GroupId { get; set; }

        /// <summary>True for the calendar that new events go to.</summary>
        public bool IsDefaultCalendar { get; set; }
    }
}
