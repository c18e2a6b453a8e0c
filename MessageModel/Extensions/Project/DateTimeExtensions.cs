using System;

namespace LanvaNo.Extensions.Project
{
    public static class DateTimeExtensions
    {
        /// <summary>The time in UTC; a missing time reads as now.</summary>
        public static DateTime ToUtcIfEmpty(this DateTime? dateTime) => dateTime?.ToUniversalTime() ?? DateTime.UtcNow;
    }
}
