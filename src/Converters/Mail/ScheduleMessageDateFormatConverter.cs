using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A schedule event to its date text in the list (day alone for an all-day event, else day and times); a date to day and time.</summary>
    public class ScheduleMessageDateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ScheduleEvent schedule)
            {
                return schedule.IsAllDay
                    ? schedule.Start.ToString("yyyy-MM-dd", culture)
                    : schedule.Start.ToString("yyyy-MM-dd HH:mm", culture) + " ~ " + schedule.End.ToString(schedule.End.Date == schedule.Start.Date ? "HH:mm" : "yyyy-MM-dd HH:mm", culture);
            }

            return value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm", culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
