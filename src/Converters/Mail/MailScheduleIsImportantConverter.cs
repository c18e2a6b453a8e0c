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
    /// Whether a schedule is important (a flag) to the list's important mark; the parameter (<see cref="TimeViewType"/>)
    /// asks for its text, its text colour or its background.
    /// </summary>
    public class MailScheduleIsImportantConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ScheduleMark.Part(value is bool important && important, "!", Brushes.Red, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
