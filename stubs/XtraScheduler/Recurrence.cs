// Stand-in for DevExpress's scheduler (XtraScheduler): the recurrence enums of a scheduled event. Their names travel as
// text (and WeekDays as its flag bits) between the program and its web pages.
using System;

namespace DevExpress.XtraScheduler
{
    public enum RecurrenceType { Daily, Weekly, Monthly, Yearly, Minutely, Hourly }

    public enum RecurrenceRange { NoEndDate, OccurrenceCount, EndByDate }

    [Flags]
    public enum WeekDays
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        WeekendDays = Sunday | Saturday,
        WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday,
        EveryDay = WeekendDays | WorkDays,
    }

    public enum WeekOfMonth { None, First, Second, Third, Fourth, Last }
}
