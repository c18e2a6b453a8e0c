using DevExpress.XtraScheduler;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Evaluation;
using LanvaNo.Types.Schedule;
using RecurrenceRange = DevExpress.XtraScheduler.RecurrenceRange;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// Turns the editor's recurrence rule into iCalendar RRULE text and back, and expands a
    /// recurring event into its occurrences, through Ical.Net.
    /// </summary>
    internal static class ScheduleRecurrence
    {
        private static readonly Dictionary<RecurrenceType, FrequencyType> Frequencies = new Dictionary<RecurrenceType, FrequencyType>
        {
            [RecurrenceType.Daily] = FrequencyType.Daily,
            [RecurrenceType.Weekly] = FrequencyType.Weekly,
            [RecurrenceType.Monthly] = FrequencyType.Monthly,
            [RecurrenceType.Yearly] = FrequencyType.Yearly,
            [RecurrenceType.Minutely] = FrequencyType.Minutely,
            [RecurrenceType.Hourly] = FrequencyType.Hourly,
        };

        private static IEnumerable<DayOfWeek> Days(WeekDays days)
            => Enum.GetValues<DayOfWeek>().Where(d => days.HasFlag((WeekDays)(1 << (int)d)));

        public static string ToRRule(ScheduleEventEditVM.RecurrenceRule rule, DateTime start)
        {
            var pattern = new RecurrencePattern(Frequencies[rule.Type], Math.Max(1, rule.Periodicity));
            var days = Days(rule.WeekDays).ToList();
            if (rule.Type == RecurrenceType.Weekly)
                pattern.ByDay.AddRange((days.Any() ? days : new List<DayOfWeek> { start.DayOfWeek }).Select(d => new WeekDay(d)));
            if (rule.Type == RecurrenceType.Monthly || rule.Type == RecurrenceType.Yearly)
            {
                if (rule.WeekOfMonth == WeekOfMonth.None || !days.Any())
                    pattern.ByMonthDay.Add(start.Day);
                else
                    pattern.ByDay.AddRange(days.Select(d => new WeekDay(d, rule.WeekOfMonth == WeekOfMonth.Last ? -1 : (int)rule.WeekOfMonth)));
                if (rule.Type == RecurrenceType.Yearly)
                    pattern.ByMonth.Add(start.Month);
            }
            if (rule.Range == RecurrenceRange.OccurrenceCount)
                pattern.Count = Math.Max(1, rule.OccurrenceCount);
            else if (rule.Range == RecurrenceRange.EndByDate)
                // The end is a day: occurrences that start on it still count.
                pattern.Until = new CalDateTime(rule.End.Date.AddDays(1).AddSeconds(-1));
            return pattern.ToString();
        }

        public static ScheduleEventEditVM.RecurrenceRule FromRRule(string text)
        {
            var pattern = new RecurrencePattern(text);
            var offset = pattern.ByDay.Select(d => d.Offset).FirstOrDefault();
            return new ScheduleEventEditVM.RecurrenceRule
            {
                Type = Frequencies.First(f => f.Value == pattern.Frequency).Key,
                Periodicity = pattern.Interval,
                WeekDays = pattern.ByDay.Aggregate((WeekDays)0, (all, d) => all | (WeekDays)(1 << (int)d.DayOfWeek)),
                WeekOfMonth = offset == null ? WeekOfMonth.None : offset < 0 ? WeekOfMonth.Last : (WeekOfMonth)offset,
                Range = pattern.Count > 0 ? RecurrenceRange.OccurrenceCount : pattern.Until != null ? RecurrenceRange.EndByDate : RecurrenceRange.NoEndDate,
                OccurrenceCount = pattern.Count ?? 0,
                End = pattern.Until?.Value.Date ?? default,
            };
        }

        /// <summary>
        /// The rule of a series whose start moves to another day: its weekdays move by as many
        /// days; a weekday's place in the month, a month day and a month follow the new start.
        /// </summary>
        public static string Shift(string text, DateTime from, DateTime to)
        {
            var days = (to.Date - from.Date).Days;
            if (days == 0)
                return text;
            var pattern = new RecurrencePattern(text);
            var fromLast = -((DateTime.DaysInMonth(to.Year, to.Month) - to.Day) / 7 + 1);
            pattern.ByDay = pattern.ByDay.Select(d => new WeekDay((DayOfWeek)(((int)d.DayOfWeek + days % 7 + 7) % 7))
                { Offset = d.Offset == null ? null : d.Offset < 0 ? fromLast : (to.Day - 1) / 7 + 1 }).ToList();
            pattern.ByMonthDay = pattern.ByMonthDay.Select(d => d == from.Day ? to.Day : d).ToList();
            pattern.ByMonth = pattern.ByMonth.Select(m => m == from.Month ? to.Month : m).ToList();
            return pattern.ToString();
        }

        /// <summary>
        /// The starts of a recurring event's occurrences that begin before the given time (null: no
        /// bound), with their index in the series (deleted and moved ones included). The series
        /// repeats its start's wall time in its zone; the starts and the bound are this machine's time.
        /// </summary>
        public static IEnumerable<(int Index, DateTime Start)> Occurrences(ScheduleEvent e, DateTime? before)
        {
            var calendarEvent = new CalendarEvent
            {
                DtStart = new CalDateTime(e.Start),
                RecurrenceRule = new RecurrencePattern(e.RecurrenceRule),
            };
            var occurrences = calendarEvent.GetOccurrences();
            if (before.HasValue)
                occurrences = occurrences.TakeWhileBefore(new CalDateTime(FromLocal(before.Value, e.StartTimeZoneId)));
            return occurrences.Select((o, i) => (i, ToLocal(o.Period.StartTime.Value, e.StartTimeZoneId)));
        }

        /// <summary>A wall time of the zone (null: this machine's) as this machine's wall time.</summary>
        public static DateTime ToLocal(DateTime time, string zoneId)
            => zoneId == null ? time : Convert(time, TimeZoneInfo.FindSystemTimeZoneById(zoneId), TimeZoneInfo.Local);

        /// <summary>This machine's wall time as a wall time of the zone (null: this machine's).</summary>
        public static DateTime FromLocal(DateTime time, string zoneId)
            => zoneId == null ? time : Convert(time, TimeZoneInfo.Local, TimeZoneInfo.FindSystemTimeZoneById(zoneId));

        /// <summary>A time that the first zone skips (its clocks go forward) is read an hour later, as iCalendar reads it.</summary>
        private static DateTime Convert(DateTime time, TimeZoneInfo from, TimeZoneInfo to)
        {
            time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            if (from.IsInvalidTime(time))
                time = time.AddHours(1);
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(time, from, to), DateTimeKind.Unspecified);
        }
    }
}
