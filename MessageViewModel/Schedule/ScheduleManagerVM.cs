using LanvaNo.Types.Option;
using LanvaNo.Types.Schedule;
using System;
using System.Collections.Generic;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// The schedule's view model: calendars, their events and how they are shown.
    /// </summary>
    public partial class ScheduleManagerVM : ViewModelBase
    {
        /// <summary>
        /// How the schedule is shown: the calendar view options, and whether the view is split.
        /// </summary>
        public class ViewSettings
        {
            public CalendarViewOption Option { get; set; } = new CalendarViewOption();

            public bool SplitView { get; set; }
        }

        /// <summary>
        /// An event that an action is aimed at; OccurrenceIndex picks one occurrence of a recurring
        /// event, null the event itself.
        /// </summary>
        public class EventTarget
        {
            public int Id { get; set; }

            public int CalendarId { get; set; }

            public int? OccurrenceIndex { get; set; }
        }

        /// <summary>
        /// One occurrence of an event in the shown range: the event, when this occurrence starts
        /// and ends, and its labels. A recurring event's occurrences carry the pattern's id and
        /// their index in the series.
        /// </summary>
        public class EventOccurrence
        {
            public ScheduleEvent Event { get; set; }

            public DateTime Start { get; set; }

            public DateTime End { get; set; }

            public int? PatternId { get; set; }

            public int? OccurrenceIndex { get; set; }

            public List<string> LabelIds { get; set; } = new List<string>();
        }
    }
}
