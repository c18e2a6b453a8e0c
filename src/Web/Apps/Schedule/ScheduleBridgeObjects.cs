/*
 * Plain data objects carry schedule state between the view-model layer and a caller of this
 * bridge. The static From factories flatten groups, calendars, labels, view settings and event
 * occurrences into strings and numbers. The request objects, in the other direction, hold nullable
 * fields so that a value left out stays null rather than turning into zero. ToFilter and ToTarget
 * convert incoming objects back into view-model types. ScheduleFormat is the shared codec: dates
 * travel as invariant "yyyy-MM-ddTHH:mm:ss" strings and colors as HTML hex strings, so both ends
 * must use those exact formats.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Schedule;

namespace LanvaNo.Web.Apps.Schedule
{
    internal class ScheduleStatusObj
    {
        public bool IsReady { get; set; }
        public bool IsLoading { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }

    internal class ScheduleGroupObj
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsDefaultGroup { get; set; }
        public string CloudEmail { get; set; }
        public List<ScheduleCalendarObj> Calendars { get; set; }

        /// <summary>
        /// Writes the group's Type enum by its name and maps the given calendars in their list
        /// order. It does not check that they carry this group's Id; the caller chooses which
        /// calendars belong. A null calendars list makes the LINQ Select throw
        /// ArgumentNullException.
        /// </summary>
        public static ScheduleGroupObj From(ScheduleGroup group, List<ScheduleCalendar> calendars)
        {
            return new ScheduleGroupObj
            {
                Id = group.Id,
                Name = group.Name,
                Type = group.Type.ToString(),
                IsDefaultGroup = group.IsDefaultGroup,
                CloudEmail = group.CloudEmail,
                Calendars = calendars.Select(ScheduleCalendarObj.From).ToList()
            };
        }
    }

    internal class ScheduleCalendarObj
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public bool IsVisible { get; set; }
        public bool IsReadOnly { get; set; }
        public int GroupId { get; set; }
        public bool IsDefaultCalendar { get; set; }

        /// <summary>
        /// The color goes through ScheduleFormat.FormatColor, so any alpha the calendar color had
        /// is dropped from the output.
        /// </summary>
        public static ScheduleCalendarObj From(ScheduleCalendar calendar)
        {
            return new ScheduleCalendarObj
            {
                Id = calendar.Id,
                Name = calendar.Name,
                Color = ScheduleFormat.FormatColor(calendar.Color),
                IsVisible = calendar.IsVisible,
                IsReadOnly = calendar.IsReadOnly,
                GroupId = calendar.GroupId,
                IsDefaultCalendar = calendar.IsDefaultCalendar
            };
        }
    }

    /// <summary>
    /// Every id is nullable, so a request can tell an omitted id apart from a real id of 0.
    /// </summary>
    internal class ScheduleCalendarRequestObj
    {
        public int? CalendarId { get; set; }
        public int? GroupId { get; set; }
        public int? AfterCalendarId { get; set; }
        public int? BeforeCalendarId { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    internal class ScheduleGroupRequestObj
    {
        public int? GroupId { get; set; }
        public int? TargetGroupId { get; set; }
        public string Name { get; set; }
    }

    internal class ScheduleSubscriptionRequestObj
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public string Url { get; set; }
    }

    internal class HolidayCountryObj
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public bool IsChecked { get; set; }
    }

    internal class ScheduleHolidayRequestObj
    {
        public string[] CountryCodes { get; set; }
    }

    internal class ScheduleEventRangeObj
    {
        public string Start { get; set; }
        public string End { get; set; }
        public ScheduleLabelFilterObj LabelFilter { get; set; }
    }

    internal class ScheduleViewOptionsObj
    {
        public int FirstDayOfWeek { get; set; }
        public int[] WorkDays { get; set; }
        /// <summary>
        /// These values come from TimeSpan.TotalMinutes and can be fractional. For example, a
        /// working start of 9:00 becomes 540 and 8:30:30 becomes 510.5.
        /// </summary>
        public double WorkingStartMinutes { get; set; }
        public double WorkingEndMinutes { get; set; }
        public double TimeScaleMinutes { get; set; }
        public string ViewMode { get; set; }
        public int DayCount { get; set; }
        public bool SplitView { get; set; }

        /// <summary>
        /// Reads nearly everything from settings.Option, but SplitView comes from the settings
        /// object itself. FirstDayOfWeek and WorkDays carry the enums' underlying integer values,
        /// not names.
        /// </summary>
        public static ScheduleViewOptionsObj From(ScheduleManagerVM.ViewSettings settings)
        {
            var o = settings.Option;
            return new ScheduleViewOptionsObj
            {
                FirstDayOfWeek = (int)o.FirstDayOfTheWeek,
                WorkDays = o.GetWorkDayOfWeekList().Select(day => (int)day).ToArray(),
                WorkingStartMinutes = o.WorkingStartTime.TotalMinutes,
                WorkingEndMinutes = o.WorkingEndTime.TotalMinutes,
                TimeScaleMinutes = o.TimeScale.TotalMinutes,
                ViewMode = o.ViewMode,
                DayCount = o.DayCount,
                SplitView = settings.SplitView
            };
        }
    }

    internal class ScheduleViewRequestObj
    {
        public string ViewMode { get; set; }
        public int? DayCount { get; set; }
        public double? TimeScaleMinutes { get; set; }
        public bool? SplitView { get; set; }
        public bool? Selected { get; set; }
    }

    internal class ScheduleLabelFilterObj
    {
        public string[] LabelIds { get; set; }
        public bool IncludeNoLabel { get; set; }

        /// <summary>
        /// LabelIds must be non-null, because the ObservableCollection constructor throws
        /// ArgumentNullException on a null collection. The ids are copied into the new collection
        /// in their array order.
        /// </summary>
        public ScheduleEventLabelFilter ToFilter()
        {
            return new ScheduleEventLabelFilter
            {
                IdList = new System.Collections.ObjectModel.ObservableCollection<string>(LabelIds),
                IncludeNoLabel = IncludeNoLabel
            };
        }
    }

    internal class ScheduleLabelObj
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }

        public static ScheduleLabelObj From(MailLabel label)
        {
            return new ScheduleLabelObj
            {
                Id = label.Id,
                Name = label.Name,
                Color = ScheduleFormat.FormatColor(label.Color)
            };
        }
    }

    internal class ScheduleEventTargetObj
    {
        public int? Id { get; set; }
        public int? CalendarId { get; set; }
        public int? OccurrenceIndex { get; set; }

        /// <summary>
        /// Id and CalendarId must both be set, because .Value on a null int? throws
        /// InvalidOperationException. OccurrenceIndex may stay null and passes through unchanged.
        /// </summary>
        public ScheduleManagerVM.EventTarget ToTarget()
        {
            return new ScheduleManagerVM.EventTarget
            {
                Id = Id.Value,
                CalendarId = CalendarId.Value,
                OccurrenceIndex = OccurrenceIndex
            };
        }
    }

    internal class ScheduleEventActionObj
    {
        public ScheduleEventTargetObj Target { get; set; }
        /// <summary>
        /// Per its name, it marks whether an action covers every occurrence of a recurring event
        /// rather than only the targeted one; nothing in this class acts on it.
        /// </summary>
        public bool AllSeries { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string LabelId { get; set; }
    }

    internal class ScheduleEventSummaryObj
    {
        public ScheduleOccurrenceObj Event { get; set; }
        public string Content { get; set; }
    }

    internal class ScheduleOccurrenceObj
    {
        public int Id { get; set; }
        public int CalendarId { get; set; }
        public string Title { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public bool IsAllDay { get; set; }
        public string EventType { get; set; }
        public int? PatternId { get; set; }
        public int? OccurrenceIndex { get; set; }
        public List<string> LabelIds { get; set; }

        /// <summary>
        /// Start and End come from the occurrence, not the event, so each repeat of a recurring
        /// event reports its own times. LabelIds is assigned by reference, so the returned object
        /// and the occurrence share the same list.
        /// </summary>
        public static ScheduleOccurrenceObj From(ScheduleManagerVM.EventOccurrence occurrence)
        {
            return new ScheduleOccurrenceObj
            {
                Id = occurrence.Event.Id,
                CalendarId = occurrence.Event.CalendarId,
                Title = string.IsNullOrWhiteSpace(occurrence.Event.Title) ? "(no title)" : occurrence.Event.Title,
                Start = ScheduleFormat.FormatDateTime(occurrence.Start),
                End = ScheduleFormat.FormatDateTime(occurrence.End),
                IsAllDay = occurrence.Event.IsAllDay,
                EventType = occurrence.Event.EventType.ToString(),
                PatternId = occurrence.PatternId,
                OccurrenceIndex = occurrence.OccurrenceIndex,
                LabelIds = occurrence.LabelIds
            };
        }
    }
}

internal static class ScheduleFormat
{
    /// <summary>
    /// 24-hour time with no fractional seconds and no offset. A time of 14:05:30.750 formats as
    /// 14:05:30, so a format-and-parse round trip loses milliseconds and DateTimeKind.
    /// </summary>
    private const string Fmt = "yyyy-MM-ddTHH:mm:ss";

    public static DateTime ParseDateTime(string s)
    {
        // Throws FormatException unless the text matches the pattern exactly. The parsed DateTime
        // has Kind Unspecified, whatever Kind it had before formatting.
        return DateTime.ParseExact(s, Fmt, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string FormatDateTime(DateTime d)
    {
        return d.ToString(Fmt, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static Color ParseColor(string hex)
    {
        // FromHtml accepts HTML color strings such as "#RRGGBB" and known color names. It throws
        // on text it cannot read.
        return System.Drawing.ColorTranslator.FromHtml(hex);
    }

    public static string FormatColor(Color c)
    {
        // Rebuilding the color from R, G and B alone sets alpha to 255 and drops any known-color
        // name, so ToHtml returns a hex string rather than a name. For example, ARGB (128, 255, 0,
        // 0) becomes "#FF0000".
        return ColorTranslator.ToHtml(Color.FromArgb(c.R, c.G, c.B));
    }
}
