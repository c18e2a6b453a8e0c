/*
 * Pairs a time zone's identifier with its display name for the time-zone list.
 */
namespace LanvaNo.Web.Apps.Schedule
{
    internal class ScheduleTimeZoneObj
    {
        public string? Id { get; set; }

        public string? Name { get; set; }
    }
}
