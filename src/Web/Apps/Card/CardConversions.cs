using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The dates of cards and filters as the pages get them. A date that is not set (null, or the
/// store's empty value DateTime.MinValue) goes out as null.
/// </summary>
internal static partial class CardConversions
{
    /// <summary>The stored value as it is, with the empty value read as null.</summary>
    public static DateTime? DbValue(DateTime? value)
    {
        if (value.HasValue == false || value.Value == DateTime.MinValue)
        {
            return null;
        }

        return value;
    }

    /// <summary>The day of a stored date, without its time of day.</summary>
    public static DateTime? ToDate(DateTime? value)
    {
        return DbValue(value)?.Date;
    }

    /// <summary>The day of a card's date (open date, laycan) as the mail analysis pages show it.</summary>
    public static DateTime? NormalizeDate(DateTime? value)
    {
        return ToDate(value);
    }

    /// <summary>The day of a card's date as the card edit page fills its date fields.</summary>
    public static DateTime? ToCardEditDate(DateTime? value)
    {
        return ToDate(value);
    }

    /// <summary>A stored point in time (an ETA…) as local time, keeping its time of day.</summary>
    public static DateTime? ToDateTime(DateTime? value)
    {
        var dateTime = DbValue(value);
        if (dateTime.HasValue && dateTime.Value.Kind == DateTimeKind.Utc)
        {
            return dateTime.Value.ToLocalTime();
        }

        return dateTime;
    }

    private static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
    {
        return new ObservableCollection<T>(items);
    }
}
