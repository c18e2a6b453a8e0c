using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// An event of a calendar.
    /// </summary>
    public class ScheduleEvent
    {
        public int Id { get; set; }

        public int CalendarId { get; set; }

        /// <summary>The iCalendar UID of an imported, subscribed or accepted event (its updates name it).</summary>
        public string Uid { get; set; }

        public string Title { get; set; }

        public bool IsAllDay { get; set; }

        public ScheduleEventType EventType { get; set; }

        public string Content { get; set; }

        /// <summary>When the event (a recurring event's first occurrence) starts and ends.</summary>
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string StartTimeZoneId { get; set; }

        public string EndTimeZoneId { get; set; }

        public List<string> LabelIds { get; set; } = new List<string>();

        /// <summary>A recurring event's rule as iCalendar RRULE text.</summary>
        public string RecurrenceRule { get; set; }

        /// <summary>The indexes of a recurring event's occurrences that were deleted or moved away.</summary>
        public List<int> ExcludedIndexes { get; set; } = new List<int>();

        /// <summary>For an occurrence taken out of a series and changed: the series' id and its index there.</summary>
        public int? PatternId { get; set; }

        public int? OccurrenceIndex { get; set; }
    }
}
