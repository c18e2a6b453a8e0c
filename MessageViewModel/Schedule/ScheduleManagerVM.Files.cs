using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using LanvaNo.Types.Schedule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// The schedule's iCalendar files: a calendar's or an event's export, a file's import into a
    /// calendar, and the subscribed calendars' feeds, all through Ical.Net.
    /// </summary>
    public partial class ScheduleManagerVM
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>Adds the events of an iCalendar file to the calendar.</summary>
        public Task ScheduleImport(int calendarId, string fileName)
        {
            var calendar = GetCalendar(calendarId);
            foreach (var e in ReadEvents(File.ReadAllText(fileName), calendar.Id))
                Add(e);
            Save(true);
            return Task.CompletedTask;
        }

        /// <summary>Writes the calendar's events to an iCalendar file.</summary>
        public Task ScheduleSave(ScheduleCalendar calendar, string fileName)
        {
            WriteEvents(Data.Events.Where(e => e.CalendarId == calendar.Id), fileName);
            return Task.CompletedTask;
        }

        /// <summary>Writes the event (or one occurrence of a series, as a single event) to an iCalendar file.</summary>
        public async Task ScheduleSave(EventTarget target, bool allSeries, string fileName)
        {
            var occurrence = await GetEventOccurrenceAsync(target);
            var e = occurrence.Event;
            if (IsOneOccurrence(e, target, allSeries))
                e = new ScheduleEvent { Title = e.Title, Content = e.Content, IsAllDay = e.IsAllDay, Start = occurrence.Start, End = occurrence.End };
            WriteEvents(new[] { e }, fileName);
        }

        /// <summary>
        /// Puts each subscribed calendar's feed in place of its events; a feed that can't be
        /// fetched or read (a wrong address, a page that is no calendar, a timeout) keeps the
        /// events it had.
        /// </summary>
        public async Task ScheduleSubscribeSynchronize()
        {
            SetLoading(true);
            try
            {
                foreach (var subscription in Data.SubscriptionUrls.ToList())
                {
                    List<ScheduleEvent> events;
                    try
                    {
                        // A webcal: address is its feed's http: address.
                        var address = Regex.Replace(subscription.Value, "^webcal:", "http:", RegexOptions.IgnoreCase);
                        events = ReadEvents(await Http.GetStringAsync(address), subscription.Key).ToList();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    Data.Events.RemoveAll(e => e.CalendarId == subscription.Key);
                    foreach (var e in events)
                        Add(e);
                }
            }
            finally
            {
                SetLoading(false);
            }
            Save(true);
        }

        private static IEnumerable<ScheduleEvent> ReadEvents(string text, int calendarId)
            => Ical.Net.Calendar.Load(text).Events.Select(ev => ToEvent(ev, calendarId));

        /// <summary>
        /// A calendar file's event with its times as this machine's wall time (the store's), as
        /// are its rule's end and its deleted occurrences; a day or a floating time stays as written.
        /// </summary>
        internal static ScheduleEvent ToEvent(CalendarEvent ev, int calendarId)
        {
            static DateTime Local(CalDateTime time)
                => time.IsFloating ? time.Value : DateTime.SpecifyKind(time.AsUtc.ToLocalTime(), DateTimeKind.Unspecified);
            var start = Local(ev.DtStart);
            var rule = ev.RecurrenceRule == null ? null : new RecurrencePattern(ev.RecurrenceRule.ToString());
            if (rule?.Until?.IsFloating == false)
                rule.Until = new CalDateTime(Local(rule.Until));
            var e = new ScheduleEvent
            {
                CalendarId = calendarId, Title = ev.Summary, Content = ev.Description, Start = start,
                End = ev.DtEnd == null ? (ev.DtStart.HasTime ? start : start.AddDays(1)) : Local(ev.DtEnd),
                IsAllDay = !ev.DtStart.HasTime, RecurrenceRule = rule?.ToString(),
            };
            if (e.RecurrenceRule != null)
            {
                e.EventType = ScheduleEventType.Recurring;
                var excluded = ev.ExceptionDates.GetAllDates().Select(Local).ToHashSet();
                if (excluded.Any())
                    e.ExcludedIndexes = ScheduleRecurrence.Occurrences(e, excluded.Max().AddSeconds(1))
                        .Where(o => excluded.Contains(o.Start)).Select(o => o.Index).ToList();
            }
            return e;
        }

        private static void WriteEvents(IEnumerable<ScheduleEvent> events, string fileName)
        {
            var calendar = new Ical.Net.Calendar();
            foreach (var e in events)
            {
                var ev = new CalendarEvent
                {
                    Summary = e.Title, Description = e.Content,
                    DtStart = e.IsAllDay ? new CalDateTime(e.Start.Year, e.Start.Month, e.Start.Day) : new CalDateTime(e.Start),
                    DtEnd = e.IsAllDay ? new CalDateTime(e.End.Year, e.End.Month, e.End.Day) : new CalDateTime(e.End),
                };
                if (e.RecurrenceRule != null)
                {
                    ev.RecurrenceRule = new RecurrencePattern(e.RecurrenceRule);
                    if (e.ExcludedIndexes.Any())
                        ev.ExceptionDates.AddRange(ScheduleRecurrence.Occurrences(e, null).TakeWhile(o => o.Index <= e.ExcludedIndexes.Max())
                            .Where(o => e.ExcludedIndexes.Contains(o.Index)).Select(o => new CalDateTime(o.Start)));
                }
                calendar.Events.Add(ev);
            }
            File.WriteAllText(fileName, new CalendarSerializer().SerializeToString(calendar));
        }
    }
}
