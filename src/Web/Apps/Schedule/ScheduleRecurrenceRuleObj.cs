/*
 * Moves a recurrence rule between the view model and the page. The scheduler's enum values travel
 * as their names and come back through Enum.Parse, and the week-day value travels as a plain
 * integer.
 */
namespace LanvaNo.Web.Apps.Schedule
{
    using System;
    using ViewModel = LanvaNo.ViewModel.Schedule;
    using System.Text.Json.Serialization;
    using DevExpress.XtraScheduler;

    internal class ScheduleRecurrenceRuleObj
    {
        public string? Type { get; set; }

        public int Periodicity { get; set; }

        public int WeekDays { get; set; }

        public string? WeekOfMonth { get; set; }

        public string? Range { get; set; }

        public int OccurrenceCount { get; set; }

        public string? End { get; set; }

        public static ScheduleRecurrenceRuleObj From(ViewModel.ScheduleEventEditVM.RecurrenceRule rule)
        {
            return new ScheduleRecurrenceRuleObj
            {
                Type = rule.Type.ToString(),
                Periodicity = rule.Periodicity,
                WeekDays = (int)rule.WeekDays,
                WeekOfMonth = rule.WeekOfMonth.ToString(),
                Range = rule.Range.ToString(),
                OccurrenceCount = rule.OccurrenceCount,
                End = ScheduleFormat.FormatDateTime(rule.End)
            };
        }

        public ViewModel.ScheduleEventEditVM.RecurrenceRule ToRule()
        {
            return new ViewModel.ScheduleEventEditVM.RecurrenceRule
            {
                Type = (RecurrenceType)Enum.Parse(typeof(RecurrenceType), this.Type!),
                Periodicity = this.Periodicity,
                WeekDays = (WeekDays)this.WeekDays,
                WeekOfMonth = (WeekOfMonth)Enum.Parse(typeof(WeekOfMonth), this.WeekOfMonth!),
                Range = (RecurrenceRange)Enum.Parse(typeof(RecurrenceRange), this.Range!),
                OccurrenceCount = this.OccurrenceCount,
                // A rule without an end date (NoEndDate, OccurrenceCount) may send none.
                End = this.End == null ? default : ScheduleFormat.ParseDateTime(this.End)
            };
        }
    }
}
