using System;

namespace Jaldevo.App.Converter
{
    /// <summary>
    /// Conversions between a stored UTC date-time and the wall-clock time of day shown in a zone.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time of day that <paramref name="dateTime"/> shows on a clock in
        /// <paramref name="timeZone"/>. A local value is already wall-clock time and keeps its time
        /// of day; a UTC or unspecified value is read as UTC and converted.
        /// </summary>
        public static TimeSpan ToLocalTimeOfDay(this DateTime dateTime, TimeZoneInfo timeZone)
        {
            if (dateTime.Kind == DateTimeKind.Local)
                return dateTime.TimeOfDay;

            var utc = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone).TimeOfDay;
        }

        /// <summary>
        /// The date of <paramref name="date"/> at the wall-clock <paramref name="timeOfDay"/> of
        /// <paramref name="timeZone"/>, as UTC; null when there is no date. For example 1 May with
        /// 09:30 in a zone at UTC+9 gives 1 May 00:30 UTC.
        /// </summary>
        public static DateTime? ToUtcDateTime(this DateTime? date, TimeSpan timeOfDay, TimeZoneInfo timeZone)
        {
            if (!date.HasValue)
                return null;

            var local = DateTime.SpecifyKind(date.Value.Date + timeOfDay, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(local, timeZone);
        }
    }
}
