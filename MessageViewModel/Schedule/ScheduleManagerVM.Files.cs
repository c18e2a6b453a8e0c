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
            Data.Events.AddRange(ReadEvents(File.ReadAllText(fileName), calendar.Id));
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
                    Data.Events.AddRange(events);
                }
            }
            finally
            {
                SetLoading(false);
            }
            Save(true);
        }

        /// <summary>A calendar file's events with their ids; an occurrence moved out of its series takes its original's place.</summary>
        private List<ScheduleEvent> ReadEvents(string text, int calendarId)
        {
            var events = new List<ScheduleEvent>();
            foreach (var ev in Ical.Net.Calendar.Load(text).Events.OrderBy(ev => ev.RecurrenceIdentifier != null))
            {
                var e = ToEvent(ev, calendarId);
                e.Id = store.NewId();
                if (ev.RecurrenceIdentifier != null)
                    PutInSeries(e, ev.RecurrenceIdentifier.StartTime, events);
                events.Add(e);
            }
            return events;
        }

        /// <summary>
        /// An occurrence moved out of its series (RECURRENCE-ID, as calendar services write it, names
        /// its original start) stands for that occurrence: the series leaves it out, and an earlier
        /// version of the moved one goes. Without its series or that occurrence it stands alone.
        /// </summary>
        private static void PutInSeries(ScheduleEvent moved, CalDateTime originalStart, List<ScheduleEvent> events)
        {
            var series = events.FirstOrDefault(s => moved.Uid != null && s.Uid == moved.Uid && s.RecurrenceRule != null);
            if (series == null)
                return;
            var original = LocalTime(originalStart);
            var index = ScheduleRecurrence.Occurrences(series, original.AddSeconds(1)).Where(o => o.Start == original).Select(o => (int?)o.Index).FirstOrDefault();
            if (index == null)
                return;
            series.ExcludedIndexes.Add(index.Value);
            events.RemoveAll(x => x.PatternId == series.Id && x.OccurrenceIndex == index);
            moved.CalendarId = series.CalendarId;
            moved.PatternId = series.Id;
            moved.OccurrenceIndex = index;
        }

        /// <summary>A calendar file's time as this machine's wall time; a day or a floating time as written.</summary>
        private static DateTime LocalTime(CalDateTime time)
            => time.IsFloating ? time.Value : DateTime.SpecifyKind(time.AsUtc.ToLocalTime(), DateTimeKind.Unspecified);

        /// <summary>
        /// A calendar file's event. A time of a zone that this machine knows keeps its zone (a
        /// series repeats in it, its rule's end read there); another zone's time reads as this
        /// machine's, as do its deleted occurrences; a day or a floating time stays as written.
        /// </summary>
        internal static ScheduleEvent ToEvent(CalendarEvent ev, int calendarId)
        {
            static string Zone(CalDateTime time) => time.IsFloating || !TimeZoneInfo.TryFindSystemTimeZoneById(time.TzId, out _) ? null : time.TzId;
            static DateTime In(CalDateTime time, string zone) => zone == null ? LocalTime(time) : DateTime.SpecifyKind(time.Value, DateTimeKind.Unspecified);
            var zone = Zone(ev.DtStart);
            var endZone = ev.DtEnd == null ? zone : Zone(ev.DtEnd);
            var start = In(ev.DtStart, zone);
            var rule = ev.RecurrenceRule == null ? null : new RecurrencePattern(ev.RecurrenceRule.ToString());
            if (rule?.Until?.IsFloating == false)
                rule.Until = new CalDateTime(ScheduleRecurrence.FromLocal(LocalTime(rule.Until), zone));
            var e = new ScheduleEvent
            {
                Uid = ev.Uid, CalendarId = calendarId, Title = ev.Summary, Content = ev.Description, Start = start,
                End = ev.DtEnd == null ? (ev.DtStart.HasTime ? start : start.AddDays(1)) : In(ev.DtEnd, endZone),
                StartTimeZoneId = zone, EndTimeZoneId = endZone, IsAllDay = !ev.DtStart.HasTime, RecurrenceRule = rule?.ToString(),
            };
            if (e.RecurrenceRule != null)
            {
                e.EventType = ScheduleEventType.Recurring;
                var excluded = ev.ExceptionDates.GetAllDates().Select(LocalTime).ToHashSet();
                if (excluded.Any())
                    e.ExcludedIndexes = ScheduleRecurrence.Occurrences(e, excluded.Max().AddSeconds(1))
                        .Where(o => excluded.Contains(o.Start)).Select(o => o.Index).ToList();
            }
            return e;
        }

        /// <summary>
        /// Writes the events with their times in their zones (this machine's for a local time), each
        /// zone described once; a series' end is written in UTC, as iCalendar asks of a zoned start.
        /// </summary>
        private static void WriteEvents(IEnumerable<ScheduleEvent> events, string fileName)
        {
            static CalDateTime Zoned(DateTime time, string zoneId) => new CalDateTime(time, zoneId ?? TimeZoneInfo.Local.Id);
            var calendar = new Ical.Net.Calendar();
            foreach (var e in events)
            {
                var ev = new CalendarEvent
                {
                    Summary = e.Title, Description = e.Content,
                    DtStart = e.IsAllDay ? new CalDateTime(e.Start.Year, e.Start.Month, e.Start.Day) : Zoned(e.Start, e.StartTimeZoneId),
                    DtEnd = e.IsAllDay ? new CalDateTime(e.End.Year, e.End.Month, e.End.Day) : Zoned(e.End, e.EndTimeZoneId),
                };
                if (e.RecurrenceRule != null)
                {
                    var rule = new RecurrencePattern(e.RecurrenceRule);
                    if (rule.Until != null && !e.IsAllDay)
                        rule.Until = new CalDateTime(TimeZoneInfo.ConvertTimeToUtc(ScheduleRecurrence.ToLocal(rule.Until.Value, e.StartTimeZoneId)), "UTC");
                    ev.RecurrenceRule = rule;
                    if (e.ExcludedIndexes.Any())
                        ev.ExceptionDates.AddRange(ScheduleRecurrence.Occurrences(e, null).TakeWhile(o => o.Index <= e.ExcludedIndexes.Max())
                            .Where(o => e.ExcludedIndexes.Contains(o.Index))
                            .Select(o => e.IsAllDay ? new CalDateTime(o.Start) : Zoned(ScheduleRecurrence.FromLocal(o.Start, e.StartTimeZoneId), e.StartTimeZoneId)));
                }
                calendar.Events.Add(ev);
            }
            foreach (var zone in calendar.Events.SelectMany(ev => new[] { ev.DtStart, ev.DtEnd }).Where(t => !t.IsFloating && !t.IsUtc).Select(t => t.TzId).Distinct().ToList())
                calendar.AddTimeZone(zone);
            File.WriteAllText(fileName, new CalendarSerializer().SerializeToString(calendar));
        }
    }
}
