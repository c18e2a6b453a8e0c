using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Types.Schedule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// The schedule page's jobs on the store: the tree of groups and calendars, the events of a
    /// range with their occurrences, and the view settings. Each change is saved at once.
    /// </summary>
    public partial class ScheduleManagerVM
    {
        /// <summary>The options window's calendar view page, which holds the schedule's view settings.</summary>
        private const string CalendarViewPage = "CalendarView";

        private readonly Calendar.ScheduleManager store;

        public ScheduleManagerVM(Calendar.ScheduleManager store)
        {
            this.store = store;
            RefreshTree();
            OptionStore.Saved += (name, option) =>
            {
                if (name == CalendarViewPage)
                    ViewOptions.Changed();
            };
        }

        private Calendar.ScheduleManager.Data Data => store.Current;

        public event EventHandler EventsChanged;

        /// <summary>True when events changed since the page last listed them.</summary>
        public bool RefreshEvents { get; private set; }

        public bool IsLoading { get; private set; }

        public bool IsSelected { get; set; }

        public ViewSettings Options => new ViewSettings { Option = OptionStore.Load(CalendarViewPage, OptionVM.DefaultCalendarViewOption), SplitView = Data.SplitView };

        /// <summary>Whether the store is ready (always: it is read on first use) and whether a load runs.</summary>
        public Tuple<bool, bool> GetLiveGatewayStatus() => Tuple.Create(true, IsLoading);

        public List<Tuple<ScheduleGroup, List<ScheduleCalendar>>> LoadTreeObjects()
            => Data.Groups.Select(g => Tuple.Create(g, Data.Calendars.Where(c => c.GroupId == g.Id).ToList())).ToList();

        public ScheduleGroup GetGroup(int groupId)
            => Data.Groups.FirstOrDefault(g => g.Id == groupId) ?? throw new InvalidOperationException($"No schedule group {groupId}.");

        public ScheduleCalendar GetCalendar(int calendarId)
            => Data.Calendars.FirstOrDefault(c => c.Id == calendarId) ?? throw new InvalidOperationException($"No calendar {calendarId}.");

        private void Save(bool eventsChanged = false)
        {
            store.Save();
            RefreshTree();
            if (eventsChanged)
            {
                RefreshEvents = true;
                EventsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Task<ScheduleGroup> CreateGroupAsync(string name)
        {
            var group = new ScheduleGroup { Id = store.NewId(), Name = name, Type = ScheduleGroupType.Connected };
            Data.Groups.Add(group);
            Save();
            return Task.FromResult(group);
        }

        public Task RenameGroupAsync(int groupId, string name)
        {
            GetGroup(groupId).Name = name;
            Save();
            return Task.CompletedTask;
        }

        /// <summary>Puts the group in the target group's place.</summary>
        public Task MoveGroupAsync(int groupId, int? targetGroupId)
        {
            var group = GetGroup(groupId);
            Data.Groups.Remove(group);
            var index = Data.Groups.FindIndex(g => g.Id == targetGroupId);
            Data.Groups.Insert(index < 0 ? Data.Groups.Count : index, group);
            Save();
            return Task.CompletedTask;
        }

        /// <summary>Deletes the group with its calendars and their events.</summary>
        public Task DeleteGroupAsync(int groupId)
        {
            var group = GetGroup(groupId);
            foreach (var calendar in Data.Calendars.Where(c => c.GroupId == groupId).ToList())
                RemoveCalendar(calendar);
            Data.Groups.Remove(group);
            Save(true);
            return Task.CompletedTask;
        }

        public Task<ScheduleCalendar> CreateCalendarAsync(int groupId, string name, Color color)
        {
            var calendar = new ScheduleCalendar { Id = store.NewId(), Name = name, Color = color, IsVisible = true, GroupId = GetGroup(groupId).Id };
            Data.Calendars.Add(calendar);
            Save();
            return Task.FromResult(calendar);
        }

        public Task SaveCalendarAsync(int calendarId, string name, Color color)
        {
            var calendar = GetCalendar(calendarId);
            calendar.Name = name;
            calendar.Color = color;
            Save(true);
            return Task.CompletedTask;
        }

        /// <summary>Moves the calendar into the group, after or before the named neighbour, else last.</summary>
        public Task MoveCalendarAsync(int calendarId, int groupId, int? afterCalendarId, int? beforeCalendarId)
        {
            var calendar = GetCalendar(calendarId);
            calendar.GroupId = GetGroup(groupId).Id;
            Data.Calendars.Remove(calendar);
            var after = Data.Calendars.FindIndex(c => c.Id == afterCalendarId);
            var before = Data.Calendars.FindIndex(c => c.Id == beforeCalendarId);
            Data.Calendars.Insert(after >= 0 ? after + 1 : before >= 0 ? before : Data.Calendars.Count, calendar);
            Save();
            return Task.CompletedTask;
        }

        public Task DeleteCalendarAsync(int calendarId)
        {
            RemoveCalendar(GetCalendar(calendarId));
            Save(true);
            return Task.CompletedTask;
        }

        private void RemoveCalendar(ScheduleCalendar calendar)
        {
            Data.Calendars.Remove(calendar);
            Data.Events.RemoveAll(e => e.CalendarId == calendar.Id);
            Data.SubscriptionUrls.Remove(calendar.Id);
        }

        /// <summary>A subscribed calendar: a read-only calendar of the subscription group that keeps its feed's address.</summary>
        public Task SaveSubscriptionAsync(string url, Color color, string name)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new InputInvalidException("Enter the calendar's address.");
            var group = Data.Groups.FirstOrDefault(g => g.Type == ScheduleGroupType.Subscription);
            if (group == null)
            {
                group = new ScheduleGroup { Id = store.NewId(), Name = "Subscriptions", Type = ScheduleGroupType.Subscription };
                Data.Groups.Add(group);
            }
            var calendar = new ScheduleCalendar { Id = store.NewId(), Name = name, Color = color, IsVisible = true, IsReadOnly = true, GroupId = group.Id };
            Data.Calendars.Add(calendar);
            Data.SubscriptionUrls[calendar.Id] = url;
            SubscriptionRequestLink = null;
            Save();
            return Task.CompletedTask;
        }

        /// <summary>The countries whose holidays may be shown, with those chosen checked.</summary>
        public Task<List<Tuple<string, string, bool>>> GetCountriesAsync()
        {
            var countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name)).GroupBy(r => r.TwoLetterISORegionName).Select(g => g.First())
                .OrderBy(r => r.EnglishName)
                .Select(r => Tuple.Create(r.TwoLetterISORegionName, r.EnglishName, Data.HolidayCountryCodes.Contains(r.TwoLetterISORegionName)))
                .ToList();
            return Task.FromResult(countries);
        }

        public Task SaveHolidayAsync(string[] countryCodes)
        {
            Data.HolidayCountryCodes = (countryCodes ?? Array.Empty<string>()).ToList();
            Save(true);
            return Task.CompletedTask;
        }

        /// <summary>Sets the view settings that are given; null ones stay. Saving the option tells ViewOptions.</summary>
        public void SetView(string viewMode, int? dayCount, double? timeScaleMinutes, bool? splitView)
        {
            var option = Options.Option;
            option.ViewMode = viewMode ?? option.ViewMode;
            option.DayCount = dayCount ?? option.DayCount;
            if (timeScaleMinutes.HasValue)
                option.TimeScale = TimeSpan.FromMinutes(timeScaleMinutes.Value);
            Data.SplitView = splitView ?? Data.SplitView;
            Save();
            OptionStore.Save(CalendarViewPage, option);
        }

        /// <summary>
        /// The occurrences of the visible calendars' events that overlap the range and pass the
        /// label filter (null: every label), in start order.
        /// </summary>
        public Task<List<EventOccurrence>> GetEventsInRangeAsync(DateTime start, DateTime end, ScheduleEventLabelFilter filter)
        {
            RefreshEvents = false;
            SelectedLabels = filter?.IdList.ToList();
            var visible = Data.Calendars.Where(c => c.IsVisible).Select(c => c.Id).ToHashSet();
            var list = Data.Events
                .Where(e => visible.Contains(e.CalendarId))
                .Where(e => filter == null || e.LabelIds.Any(filter.IdList.Contains) || (filter.IncludeNoLabel && !e.LabelIds.Any()))
                .SelectMany(e => Occurrences(e, end))
                .Where(o => o.Start < end && o.End > start)
                .OrderBy(o => o.Start)
                .ToList();
            return Task.FromResult(list);
        }

        /// <summary>The occurrences (this machine's times) that begin before the given time.</summary>
        private IEnumerable<EventOccurrence> Occurrences(ScheduleEvent e, DateTime before)
        {
            var duration = Duration(e);
            if (e.RecurrenceRule == null)
            {
                var start = ScheduleRecurrence.ToLocal(e.Start, e.StartTimeZoneId);
                return new[] { new EventOccurrence { Event = e, Start = start, End = start + duration, PatternId = e.PatternId, OccurrenceIndex = e.OccurrenceIndex, LabelIds = e.LabelIds } };
            }
            return ScheduleRecurrence.Occurrences(e, before)
                .Where(o => !e.ExcludedIndexes.Contains(o.Index))
                .Select(o => new EventOccurrence { Event = e, Start = o.Start, End = o.Start + duration, PatternId = e.Id, OccurrenceIndex = o.Index, LabelIds = e.LabelIds });
        }

        /// <summary>How long the event (each occurrence of a series) lasts, its start and end each read in its zone.</summary>
        private static TimeSpan Duration(ScheduleEvent e)
            => ScheduleRecurrence.ToLocal(e.End, e.EndTimeZoneId) - ScheduleRecurrence.ToLocal(e.Start, e.StartTimeZoneId);

        internal ScheduleEvent GetEvent(int eventId)
            => Data.Events.FirstOrDefault(e => e.Id == eventId) ?? throw new InvalidOperationException($"No schedule event {eventId}.");

        /// <summary>The target's occurrence; a target without an index, or a single event, gives the event itself.</summary>
        public Task<EventOccurrence> GetEventOccurrenceAsync(EventTarget target)
        {
            var e = GetEvent(target.Id);
            if (e.RecurrenceRule == null || target.OccurrenceIndex == null)
                return Task.FromResult(Occurrences(e, ScheduleRecurrence.ToLocal(e.End, e.EndTimeZoneId).AddTicks(1)).First());
            var index = target.OccurrenceIndex.Value;
            var start = ScheduleRecurrence.Occurrences(e, null).TakeWhile(o => o.Index <= index).Where(o => o.Index == index).Select(o => o.Start).FirstOrDefault();
            if (start == default || e.ExcludedIndexes.Contains(index))
                throw new InvalidOperationException($"Event {e.Id} has no occurrence {index}.");
            return Task.FromResult(new EventOccurrence { Event = e, Start = start, End = start + Duration(e), PatternId = e.Id, OccurrenceIndex = index, LabelIds = e.LabelIds });
        }

        private static bool IsOneOccurrence(ScheduleEvent e, EventTarget target, bool allSeries)
            => e.RecurrenceRule != null && !allSeries && target.OccurrenceIndex.HasValue;

        /// <summary>
        /// Takes one occurrence out of its series as an event of its own, which keeps the series'
        /// id and the occurrence's index.
        /// </summary>
        internal ScheduleEvent DetachOccurrence(EventOccurrence occurrence)
        {
            var series = occurrence.Event;
            series.ExcludedIndexes.Add(occurrence.OccurrenceIndex.Value);
            var single = Copy(series);
            single.Start = ScheduleRecurrence.FromLocal(occurrence.Start, series.StartTimeZoneId);
            single.End = ScheduleRecurrence.FromLocal(occurrence.End, series.EndTimeZoneId);
            single.PatternId = series.Id;
            single.OccurrenceIndex = occurrence.OccurrenceIndex;
            Data.Events.Add(single);
            return single;
        }

        private ScheduleEvent Copy(ScheduleEvent e) => new ScheduleEvent
        {
            Id = store.NewId(), CalendarId = e.CalendarId, Title = e.Title, IsAllDay = e.IsAllDay, Content = e.Content,
            Start = e.Start, End = e.End, StartTimeZoneId = e.StartTimeZoneId, EndTimeZoneId = e.EndTimeZoneId,
            LabelIds = e.LabelIds.ToList(), EventType = ScheduleEventType.Normal,
        };

        /// <summary>
        /// Moves the target to the new start and end. One occurrence of a series is taken out of
        /// it; a whole series is shifted by the occurrence's move.
        /// </summary>
        public async Task MoveEventAsync(EventTarget target, bool allSeries, DateTime start, DateTime end)
        {
            var occurrence = await GetEventOccurrenceAsync(target);
            var e = IsOneOccurrence(occurrence.Event, target, allSeries) ? DetachOccurrence(occurrence) : occurrence.Event;
            Place(e, occurrence, start, end);
            Save(true);
        }

        /// <summary>
        /// Shifts the event so that its occurrence starts and ends at the given times (this machine's):
        /// a whole series by that occurrence's move, its rule taken along.
        /// </summary>
        private static void Place(ScheduleEvent e, EventOccurrence occurrence, DateTime start, DateTime end)
        {
            var from = e.Start;
            e.Start += ScheduleRecurrence.FromLocal(start, e.StartTimeZoneId) - ScheduleRecurrence.FromLocal(occurrence.Start, e.StartTimeZoneId);
            e.End = ScheduleRecurrence.FromLocal(ScheduleRecurrence.ToLocal(e.Start, e.StartTimeZoneId) + (end - start), e.EndTimeZoneId);
            if (e.RecurrenceRule != null)
                e.RecurrenceRule = ScheduleRecurrence.Shift(e.RecurrenceRule, from, e.Start);
        }

        /// <summary>Deletes one occurrence of a series, or the event (a whole series with the occurrences taken out of it).</summary>
        public async Task DeleteEventAsync(EventTarget target, bool allSeries)
        {
            var occurrence = await GetEventOccurrenceAsync(target);
            var e = occurrence.Event;
            if (IsOneOccurrence(e, target, allSeries))
                e.ExcludedIndexes.Add(target.OccurrenceIndex.Value);
            else
                Data.Events.RemoveAll(x => x == e || (e.RecurrenceRule != null && x.PatternId == e.Id));
            Save(true);
        }

        /// <summary>Gives the target the label (none when null); one occurrence of a series is taken out of it.</summary>
        public async Task SaveEventLabelAsync(EventTarget target, bool allSeries, string labelId)
        {
            var occurrence = await GetEventOccurrenceAsync(target);
            var e = IsOneOccurrence(occurrence.Event, target, allSeries) ? DetachOccurrence(occurrence) : occurrence.Event;
            e.LabelIds = labelId == null ? new List<string>() : new List<string> { labelId };
            Save(true);
        }

        /// <summary>
        /// Copies the event, or one occurrence of a series as a single event, to the given start
        /// and end (else the same time).
        /// </summary>
        public async Task<ScheduleEvent> CopyEventAsync(EventTarget target, bool allSeries, DateTime? start, DateTime? end)
        {
            var occurrence = await GetEventOccurrenceAsync(target);
            var copy = Copy(occurrence.Event);
            if (IsOneOccurrence(occurrence.Event, target, allSeries))
                copy.Start = ScheduleRecurrence.FromLocal(occurrence.Start, copy.StartTimeZoneId);
            else if (occurrence.Event.RecurrenceRule != null)
            {
                copy.RecurrenceRule = occurrence.Event.RecurrenceRule;
                copy.EventType = ScheduleEventType.Recurring;
            }
            // The copy of the chosen occurrence starts at the given time, and a copied series with it.
            var to = start ?? occurrence.Start;
            Place(copy, occurrence, to, end ?? to + (occurrence.End - occurrence.Start));
            Data.Events.Add(copy);
            Save(true);
            return copy;
        }

        internal void Add(ScheduleEvent e)
        {
            e.Id = store.NewId();
            Data.Events.Add(e);
        }

        internal void SaveEvents() => Save(true);

        /// <summary>A series counted anew (its rule or first day changed): its deleted and separately edited occurrences go.</summary>
        internal void ResetOccurrences(ScheduleEvent series)
        {
            series.ExcludedIndexes.Clear();
            Data.Events.RemoveAll(x => x.PatternId == series.Id);
        }

        /// <summary>
        /// An accepted invitation's event, put in the default calendar (else the first that takes
        /// events, else a new default calendar). An updated invitation (the same UID) takes the
        /// place of the event, or of the series' occurrence, that it updates.
        /// </summary>
        internal void AddInvitation(Ical.Net.CalendarComponents.CalendarEvent invitation)
        {
            var calendars = Data.Calendars.Where(c => !c.IsReadOnly).ToList();
            var e = ToEvent(invitation, (calendars.FirstOrDefault(c => c.IsDefaultCalendar) ?? calendars.FirstOrDefault() ?? store.AddDefaultCalendar()).Id);
            e.Id = store.NewId();
            var earlier = Data.Events.FirstOrDefault(x => e.Uid != null && x.Uid == e.Uid && x.PatternId == null && calendars.Any(c => c.Id == x.CalendarId));
            if (invitation.RecurrenceIdentifier != null)
                PutInSeries(e, invitation.RecurrenceIdentifier.StartTime, Data.Events);
            else if (earlier != null)
            {
                e.CalendarId = earlier.CalendarId;
                Data.Events.RemoveAll(x => x == earlier || x.PatternId == earlier.Id);
            }
            Data.Events.Add(e);
            Save(true);
        }

        /// <summary>A new label, kept with the mail labels.</summary>
        internal MailLabel AddLabel(string name, Color color) => LabelList.AddAsync(color, name).Result.Label;
    }
}
