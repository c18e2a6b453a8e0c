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
    /// <summary>Whether a message is read (or an unread count) to its text colour: read or none unread grey, else black.</summary>
    public class UnreadCountToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool unread = value is bool read ? !read : value is int count && count > 0;
            return unread ? Brushes.Black : Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
