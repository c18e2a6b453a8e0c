using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using LanvaNo.Types.Schedule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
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
        /// fetched keeps the events it had.
        /// </summary>
        public async Task ScheduleSubscribeSynchronize()
        {
            SetLoading(true);
            try
            {
                foreach (var subscription in Data.SubscriptionUrls.ToList())
                {
                    string text;
                    try
                    {
                        text = await Http.GetStringAsync(subscription.Value);
                    }
                    catch (HttpRequestException)
                    {
                        continue;
                    }
                    Data.Events.RemoveAll(e => e.CalendarId == subscription.Key);
                    foreach (var e in ReadEvents(text, subscription.Key))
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
        {
            foreach (var ev in Ical.Net.Calendar.Load(text).Events)
            {
                var start = ev.DtStart.Value;
                var e = new ScheduleEvent
                {
                    CalendarId = calendarId, Title = ev.Summary, Content = ev.Description, Start = start,
                    End = ev.DtEnd?.Value ?? (ev.DtStart.HasTime ? start : start.AddDays(1)),
                    IsAllDay = !ev.DtStart.HasTime, RecurrenceRule = ev.RecurrenceRule?.ToString(),
                };
                if (e.RecurrenceRule != null)
                {
                    e.EventType = ScheduleEventType.Recurring;
                    var excluded = ev.ExceptionDates.GetAllDates().Select(d => d.Value).ToHashSet();
                    if (excluded.Any())
                        e.ExcludedIndexes = ScheduleRecurrence.Occurrences(e, excluded.Max().AddSeconds(1))
                            .Where(o => excluded.Contains(o.Start)).Select(o => o.Index).ToList();
                }
                yield return e;
            }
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
