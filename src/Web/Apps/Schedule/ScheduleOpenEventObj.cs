/*
 * Describes how the event editor was opened: which event, in what mode, whether the whole series
 * applies and, for new events, the time range and calendar.
 */
namespace LanvaNo.Web.Apps.Schedule
{
    using System;

    internal class ScheduleOpenEventObj
    {
        public ScheduleEventTargetObj Target { get; set; } = null!;

        public string Mode { get; set; } = null!;

        public bool AllSeries { get; set; }

        public string Start { get; set; } = null!;

        public string End { get; set; } = null!;

        public int? CalendarId { get; set; }

        public ScheduleEditMode ToEditMode()
        {
            // Parsing ignores case, so "edit" and "Edit" both match; a null or unknown Mode makes
            // Enum.Parse throw.
            return (ScheduleEditMode)Enum.Parse(typeof(ScheduleEditMode), Mode, true);
        }

        public bool IsExistingEvent()
        {
            var editMode = ToEditMode();
            return editMode == ScheduleEditMode.Edit || editMode == ScheduleEditMode.Open;
        }
    }
}
