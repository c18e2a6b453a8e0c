using System;
using System.Collections.Generic;

namespace LanvaNo.Types
{
    /// <summary>
    /// The time zones a user can pick from.
    /// </summary>
    public static class TimeZoneInfoUnit
    {
        /// <summary>
        /// The time zones this machine knows.
        /// </summary>
        public static IReadOnlyList<TimeZoneInfo> List()
        {
            return TimeZoneInfo.GetSystemTimeZones();
        }
    }
}
