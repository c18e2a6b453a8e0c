/*
 * Turns a mail date-group label back into the date range it covers, with End as the midnight that
 * closes the period. The label is compared with a series of resource strings. Week-based groups
 * count back from GetStartOfWeek, which follows the current culture's first day of week. A label
 * matching none of these is tried as a day name through ParseLocalizedDayOfWeek, and anything
 * still unmatched is logged and raises ArgumentException.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail;

public partial class MailListAndViewerControl : UserControl
{
    #region Date Grouping

    internal static (DateTime Start, DateTime End) GetDateRangeForGroup(string groupValue)
    {
        var today = DateTime.Today;

        if (groupValue == StringResourceLoader.GetString(51836))
        {
            return (today, today.AddDays(1));
        }

        if (groupValue == StringResourceLoader.GetString(51555))
        {
            var yesterday = today.AddDays(-1);
            return (yesterday, yesterday.AddDays(1));
        }

        if (groupValue == StringResourceLoader.GetString(52737))
        {
            // Example: with Monday as first day and today Wednesday the 10th, the week starts
            // Monday the 8th, so this range runs from Monday the 1st to Monday the 8th.
            var lastWeek = GetStartOfWeek(today).AddDays(-7);
            return (lastWeek, lastWeek.AddDays(7));
        }

        if (groupValue == StringResourceLoader.GetString(53146))
        {
            var twoWeeksAgo = GetStartOfWeek(today).AddDays(-14);
            return (twoWeeksAgo, twoWeeksAgo.AddDays(7));
        }

        if (groupValue == StringResourceLoader.GetString(53103))
        {
            var threeWeeksAgo = GetStartOfWeek(today).AddDays(-21);
            return (threeWeeksAgo, threeWeeksAgo.AddDays(7));
        }

        if (groupValue == StringResourceLoader.GetString(53050))
        {
            // Ends where the range three weeks back begins and starts at the first of the previous
            // month.
            var end = GetStartOfWeek(today).AddDays(-21);
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            return (firstOfMonth.AddMonths(-1), end);
        }

        if (groupValue == StringResourceLoader.GetString(52463))
        {
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            // DateTime.MinValue as Start makes this group take in every older date.
            return (DateTime.MinValue, firstOfMonth.AddMonths(-1));
        }

        var dayOfWeek = ParseLocalizedDayOfWeek(groupValue);
        if (dayOfWeek.HasValue)
        {
            // Adding 7 before % 7 keeps the result in 0..6; today Tuesday (2) and label Friday (5)
            // give (7+2-5)%7 = 4 days back, and the same day gives 0.
            var daysBack = (7 + ((int)today.DayOfWeek - (int)dayOfWeek.Value)) % 7;
            var day = today.AddDays(-daysBack);
            return (day, day.AddDays(1));
        }

        ErrorLogger.Log(string.Concat(StringResourceLoader.GetString(52425), groupValue), StringResourceLoader.GetString(52372), StringResourceLoader.GetString(52728));
        throw new ArgumentException(string.Concat(StringResourceLoader.GetString(52425), groupValue));
    }

    internal static DateTime GetStartOfWeek(DateTime dt)
    {
        // Sunday (0) in a Monday-first culture (1) gives (7-1)%7 = 6 days back.
        var diff = (7 + ((int)dt.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
        return dt.AddDays(-diff);
    }

    internal static DayOfWeek? ParseLocalizedDayOfWeek(string localized)
    {
        var culture = Thread.CurrentThread.CurrentCulture;

        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
        {
            var dayName = culture.DateTimeFormat.GetDayName(day);
            var abbreviatedName = culture.DateTimeFormat.GetAbbreviatedDayName(day);

            // Full and abbreviated names match case-insensitively, and the first match in enum
            // order wins.
            if (string.Equals(localized, dayName, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(localized, abbreviatedName, StringComparison.CurrentCultureIgnoreCase))
            {
                return day;
            }
        }

        return null;
    }

    #endregion Date Grouping
}
