/*
 * Carries an event's editable fields between the page and the schedule edit view model, with dates
 * as formatted strings and the recurrence as a nested object. From converts view-model data for
 * sending, and ToData converts posted data back. Both route Start and End through ScheduleFormat,
 * so the page and the view model share one date text format.
 */
namespace LanvaNo.Web.Apps.Schedule
{
    using Jaldevo.App.Web;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using ViewModel = LanvaNo.ViewModel.Schedule;
    using Types = LanvaNo.Types;

    internal class ScheduleEventEditDataObj
    {
        public int? Id { get; set; }

        public string? Title { get; set; }

        public string? Content { get; set; }

        public string? Start { get; set; }

        public string? End { get; set; }

        public string? StartTimeZoneId { get; set; }

        public string? EndTimeZoneId { get; set; }

        public bool IsAllDay { get; set; }

        public int CalendarId { get; set; }

        public List<string>? LabelIds { get; set; }

        public ScheduleRecurrenceRuleObj? Recurrence { get; set; }

        public static ScheduleEventEditDataObj From(ViewModel.ScheduleEventEditVM.EditData data)
        {
            return new ScheduleEventEditDataObj
            {
                Id = data.Id,
                Title = data.Title,
                Content = data.Content,
                Start = ScheduleFormat.FormatDateTime(data.Start),
                End = ScheduleFormat.FormatDateTime(data.End),
                StartTimeZoneId = data.StartTimeZoneId,
                EndTimeZoneId = data.EndTimeZoneId,
                IsAllDay = data.IsAllDay,
                CalendarId = data.CalendarId,
                LabelIds = data.LabelIds,
                Recurrence = data.Recurrence == null ? null : ScheduleRecurrenceRuleObj.From(data.Recurrence)
            };
        }

        public ViewModel.ScheduleEventEditVM.EditData ToData()
        {
            return new ViewModel.ScheduleEventEditVM.EditData
            {
                Id = this.Id,
                Title = this.Title,
                Content = this.Content,
                Start = ScheduleFormat.ParseDateTime(this.Start),
                End = ScheduleFormat.ParseDateTime(this.End),
                StartTimeZoneId = this.StartTimeZoneId,
                EndTimeZoneId = this.EndTimeZoneId,
                IsAllDay = this.IsAllDay,
                CalendarId = this.CalendarId,
                LabelIds = this.LabelIds,
                Recurrence = this.Recurrence?.ToRule()
            };
        }
    }
}
