using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Option
{
    /// <summary>
    /// How the schedule is shown: the first day of the week, the work week, the working hours, the
    /// time scale, and the view with its number of days.
    /// </summary>
    public class CalendarViewOption
    {
        public DayOfWeek FirstDayOfTheWeek { get; set; }

        public TimeSpan WorkingStartTime { get; set; }

        public TimeSpan WorkingEndTime { get; set; }

        public TimeSpan TimeScale { get; set; }

        public string ViewMode { get; set; }

        public int DayCount { get; set; }

        public bool ShowSundayInWorkWeek { get; set; }

        public bool ShowMondayInWorkWeek { get; set; }

        public bool ShowTuesdayInWorkWeek { get; set; }

        public bool ShowWednesdayInWorkWeek { get; set; }

        public bool ShowThursdayInWorkWeek { get; set; }

        public bool ShowFridayInWorkWeek { get; set; }

        public bool ShowSaturdayInWorkWeek { get; set; }

        /// <summary>The days of the work week, Sunday first.</summary>
        public List<DayOfWeek> GetWorkDayOfWeekList()
        {
            var days = new List<DayOfWeek>();
            if (ShowSundayInWorkWeek) days.Add(DayOfWeek.Sunday);
            if (ShowMondayInWorkWeek) days.Add(DayOfWeek.Monday);
            if (ShowTuesdayInWorkWeek) days.Add(DayOfWeek.Tuesday);
            if (ShowWednesdayInWorkWeek) days.Add(DayOfWeek.Wednesday);
            if (ShowThursdayInWorkWeek) days.Add(DayOfWeek.Thursday);
            if (ShowFridayInWorkWeek) days.Add(DayOfWeek.Friday);
            if (ShowSaturdayInWorkWeek) days.Add(DayOfWeek.Saturday);
            return days;
        }
    }
}
