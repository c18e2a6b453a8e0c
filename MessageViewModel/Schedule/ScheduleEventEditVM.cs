using DevExpress.XtraScheduler;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// The event editor: loads a new, existing or duplicated event into its form data, and saves
    /// the form back through the schedule's view model.
    /// </summary>
    public class ScheduleEventEditVM
    {
        /// <summary>The event form's data; Id is null for a new event.</summary>
        public class EditData
        {
            public int? Id { get; set; }
            public string Title { get; set; }
            public string Content { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public string StartTimeZoneId { get; set; }
            public string EndTimeZoneId { get; set; }
            public bool IsAllDay { get; set; }
            public int CalendarId { get; set; }
            public List<string> LabelIds { get; set; }
            public RecurrenceRule Recurrence { get; set; }
        }

        /// <summary>How an event repeats; End is the last day when Range is EndByDate.</summary>
        public class RecurrenceRule
        {
            public RecurrenceType Type { get; set; }
            public int Periodicity { get; set; }
            public WeekDays WeekDays { get; set; }
            public WeekOfMonth WeekOfMonth { get; set; }
            public RecurrenceRange Range { get; set; }
            public int OccurrenceCount { get; set; }
            public DateTime End { get; set; }
        }

        private readonly ScheduleManagerVM manager;
        private EditData data = new EditData { LabelIds = new List<string>() };
        private ScheduleManagerVM.EventOccurrence editing;
        private bool allSeries;

        public ScheduleEventEditVM(ScheduleManagerVM manager)
        {
            this.manager = manager;
        }

        public bool IsReadOnly { get; private set; }

        /// <summary>Only an event that exists can be duplicated.</summary>
        public bool CanDuplicate => data.Id.HasValue;

        /// <summary>One occurrence of a series is edited without its rule.</summary>
        public bool CanEditRecurrence => editing == null || !IsOneOccurrence;

        private bool IsOneOccurrence => editing?.Event.RecurrenceRule != null && !allSeries;

        /// <summary>The calendars an event can be saved in.</summary>
        public List<ScheduleCalendar> Calendars => manager.LoadTreeObjects().SelectMany(t => t.Item2).Where(c => !c.IsReadOnly).ToList();

        public IEnumerable<MailLabel> Labels => manager.Labels;

        public EditData GetInitialData() => data;

        public async Task LoadEventAsync(ScheduleManagerVM.EventTarget target, bool allSeries, bool open)
        {
            this.allSeries = allSeries || target.OccurrenceIndex == null;
            editing = await manager.GetEventOccurrenceAsync(target);
            var e = editing.Event;
            IsReadOnly = open || manager.GetCalendar(e.CalendarId).IsReadOnly;
            var whole = !IsOneOccurrence;
            data = new EditData
            {
                Id = e.Id, Title = e.Title, Content = e.Content, IsAllDay = e.IsAllDay, CalendarId = e.CalendarId,
                Start = whole ? e.Start : ScheduleRecurrence.FromLocal(editing.Start, e.StartTimeZoneId),
                End = whole ? e.End : ScheduleRecurrence.FromLocal(editing.End, e.EndTimeZoneId),
                StartTimeZoneId = e.StartTimeZoneId, EndTimeZoneId = e.EndTimeZoneId, LabelIds = e.LabelIds.ToList(),
                Recurrence = whole && e.RecurrenceRule != null ? ScheduleRecurrence.FromRRule(e.RecurrenceRule) : null,
            };
        }

        /// <summary>A new event in the calendar (else the default calendar).</summary>
        public void SetUpDefaultData(DateTime start, DateTime end, int calendarId)
        {
            var calendars = Calendars;
            var calendar = calendars.FirstOrDefault(c => c.Id == calendarId) ?? calendars.FirstOrDefault(c => c.IsDefaultCalendar) ?? calendars.FirstOrDefault();
            data = new EditData { Start = start, End = end, CalendarId = calendar?.Id ?? calendarId, LabelIds = new List<string>() };
        }

        /// <summary>A new event with the target's data.</summary>
        public async Task DuplicateAsync(ScheduleManagerVM.EventTarget target)
        {
            await LoadEventAsync(target, true, false);
            editing = null;
            IsReadOnly = false;
            data.Id = null;
        }

        public bool IsRecurrenceChanged(EditData changed)
        {
            var before = data.Recurrence == null ? null : ScheduleRecurrence.ToRRule(data.Recurrence, data.Start);
            var after = changed.Recurrence == null ? null : ScheduleRecurrence.ToRRule(changed.Recurrence, changed.Start);
            return editing?.Event.RecurrenceRule != null && before != after;
        }

        public string CreateRecurrenceText()
        {
            var rule = data.Recurrence;
            if (rule == null)
                return string.Empty;
            var text = $"{rule.Type}, every {Math.Max(1, rule.Periodicity)}";
            if (rule.WeekDays != 0)
                text += $", {rule.WeekDays}";
            if (rule.Range == RecurrenceRange.OccurrenceCount)
                text += $", {rule.OccurrenceCount} times";
            else if (rule.Range == RecurrenceRange.EndByDate)
                text += $", until {rule.End:yyyy-MM-dd}";
            return text;
        }

        /// <summary>
        /// Saves the form; its times are wall times of their zones (none: this machine's). It is
        /// refused (false) when the event is read-only, ends before it starts, repeats until a day
        /// before its start (or none), or its calendar can't take events.
        /// </summary>
        public bool Save(EditData changed)
        {
            if (IsReadOnly || ScheduleRecurrence.ToLocal(changed.End, changed.EndTimeZoneId) < ScheduleRecurrence.ToLocal(changed.Start, changed.StartTimeZoneId)
                || (changed.Recurrence?.Range == RecurrenceRange.EndByDate && changed.Recurrence.End < changed.Start.Date)
                || !Calendars.Any(c => c.Id == changed.CalendarId))
                return false;
            ScheduleEvent e;
            if (editing == null)
            {
                e = new ScheduleEvent();
                manager.Add(e);
            }
            else
                e = IsOneOccurrence ? manager.DetachOccurrence(editing) : editing.Event;
            // A series whose rule or first day changes counts its occurrences anew.
            if (!IsOneOccurrence && (IsRecurrenceChanged(changed) || (e.RecurrenceRule != null && changed.Start.Date != data.Start.Date)))
                manager.ResetOccurrences(e);
            e.Title = changed.Title;
            e.Content = changed.Content;
            e.Start = changed.Start;
            e.End = changed.End;
            e.StartTimeZoneId = changed.StartTimeZoneId;
            e.EndTimeZoneId = changed.EndTimeZoneId;
            e.IsAllDay = changed.IsAllDay;
            e.CalendarId = changed.CalendarId;
            e.LabelIds = changed.LabelIds?.ToList() ?? new List<string>();
            if (!IsOneOccurrence)
            {
                e.RecurrenceRule = changed.Recurrence == null ? null : ScheduleRecurrence.ToRRule(changed.Recurrence, changed.Start);
                e.EventType = e.RecurrenceRule == null ? ScheduleEventType.Normal : ScheduleEventType.Recurring;
            }
            manager.SaveEvents();
            // A second save writes the same event, not another occurrence taken out of the series.
            editing = new ScheduleManagerVM.EventOccurrence { Event = e, Start = e.Start, End = e.End };
            allSeries = true;
            data = changed;
            data.Id = e.Id;
            return true;
        }

        public Task<bool> SaveEvent(EditData changed) => Task.FromResult(Save(changed));

        public Task<MailLabel> CreateLabel(string name, Color color) => Task.FromResult(manager.AddLabel(name, color));
    }
}
