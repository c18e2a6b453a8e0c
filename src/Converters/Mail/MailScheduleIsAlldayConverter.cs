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
    /// <summary>
    /// Whether a schedule event (or a flag) is all day to the list's all-day mark; the parameter (<see cref="TimeViewType"/>)
    /// asks for its text, its text colour or its background. Not all day: no text, default colours.
    /// </summary>
    public class MailScheduleIsAlldayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool allDay = value is ScheduleEvent schedule ? schedule.IsAllDay : value is bool flag && flag;
            return ScheduleMark.Part(allDay, "All day", Brushes.SteelBlue, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The parts of a schedule mark that the list's schedule converters give.</summary>
    internal static class ScheduleMark
    {
        public static object Part(bool shown, string text, Brush background, object parameter)
        {
            switch (parameter is TimeViewType part ? part : TimeViewType.Plum)
            {
                case TimeViewType.Font:
                    return shown ? Brushes.White : Brushes.Black;
                case TimeViewType.Background:
                    return shown ? background : Brushes.Transparent;
                default:
                    return shown ? text : string.Empty;
            }
        }
    }
}
