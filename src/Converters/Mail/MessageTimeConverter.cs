using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A message's date to the list's date text: the time for today, month and day for this year, else the full date.</summary>
    public class MessageTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date))
            {
                return string.Empty;
            }

            DateTime local = date.ToLocalTime();
            if (local.Date == DateTime.Today)
            {
                return local.ToString("HH:mm", culture);
            }

            return local.ToString(local.Year == DateTime.Today.Year ? "MM/dd" : "yyyy/MM/dd", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
