using LanvaNo.Core;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Types.Schedule;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.ViewModel.Calendar
{
    /// <summary>
    /// The schedule's store: groups, calendars, events, labels and the split view, kept as one JSON
    /// file in the app's data folder and written after each change.
    /// </summary>
    public class ScheduleManager
    {
        private const string FileName = "schedule.json";
        private readonly string folder;
        private Data data;

        public ScheduleManager() : this(UserProfile.Active.Folder) { }

        public ScheduleManager(string folder)
        {
            this.folder = folder;
            OptionStore.Saved += (name, option) =>
            {
                if (option is CalendarSubscribeOption)
                    SubscribeIntervalChanged?.Invoke(this, SelectedSubscribeInterval);
            };
        }

        public class Data
        {
            public int NextId { get; set; } = 1;
            public List<ScheduleGroup> Groups { get; set; } = new List<ScheduleGroup>();
            public List<ScheduleCalendar> Calendars { get; set; } = new List<ScheduleCalendar>();
            public List<ScheduleEvent> Events { get; set; } = new List<ScheduleEvent>();
            /// <summary>Subscribed calendars' feed addresses by calendar id.</summary>
            public Dictionary<int, string> SubscriptionUrls { get; set; } = new Dictionary<int, string>();
            public List<string> HolidayCountryCodes { get; set; } = new List<string>();
            public bool SplitView { get; set; }
        }

        /// <summary>The stored data, read on first use; a new store gets the default group and calendar.</summary>
        public Data Current
        {
            get
            {
                if (data != null)
                    return data;
                var path = Path.Combine(folder, FileName);
                data = File.Exists(path) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(path)) : new Data();
                if (!data.Groups.Any())
                    AddDefaultCalendar();
                return data;
            }
        }

        /// <summary>A new default calendar, in the default group (made anew when there is none).</summary>
        public ScheduleCalendar AddDefaultCalendar()
        {
            var group = Current.Groups.FirstOrDefault(g => g.IsDefaultGroup);
            if (group == null)
            {
                group = new ScheduleGroup { Id = NewId(), Name = "My calendars", Type = ScheduleGroupType.Connected, IsDefaultGroup = true };
                data.Groups.Add(group);
            }
            var calendar = new ScheduleCalendar { Id = NewId(), Name = "Calendar", Color = System.Drawing.Color.SteelBlue, IsVisible = true, GroupId = group.Id, IsDefaultCalendar = true };
            data.Calendars.Add(calendar);
            return calendar;
        }

        /// <summary>How often the subscribed calendars are fetched: the calendar subscription option.</summary>
        public ScheduleSubscribeInterval SelectedSubscribeInterval
            => (ScheduleSubscribeInterval)OptionStore.Load<CalendarSubscribeOption>("CalendarSubscribe").SubscribeIntervalMinutes;

        /// <summary>Raised when the options window saves the calendar subscription option.</summary>
        public event System.EventHandler<ScheduleSubscribeInterval> SubscribeIntervalChanged;

        public int NewId() => (data ?? Current).NextId++;

        public void Save()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, FileName), JsonConvert.SerializeObject(Current, Formatting.Indented));
        }
    }
}
