/*
 * Bundles what the edit page needs when it opens: the event, the permission flags, the calendar,
 * label and time-zone choices, the editor page address and the recurrence summary text.
 */
namespace LanvaNo.Web.Apps.Schedule
{
    using System.Collections.Generic;

    internal class ScheduleEventEditInitialObj
    {
        public ScheduleEventEditDataObj Event { get; set; } = null!;

        public bool IsReadOnly { get; set; }

        public bool CanDuplicate { get; set; }

        public List<ScheduleCalendarObj> Calendars { get; set; } = null!;

        public List<ScheduleLabelObj> Labels { get; set; } = null!;

        public List<ScheduleTimeZoneObj> TimeZones { get; set; } = null!;

        public string? EditorUrl { get; set; }

        public bool CanEditRecurrence { get; set; }

        public string? RecurrenceText { get; set; }
    }
}
