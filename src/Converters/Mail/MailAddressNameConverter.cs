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
    /// <summary>An address text ("Name &lt;address&gt;", several separated by commas) to the names shown in the list; an address without a name stays.</summary>
    public class MailAddressNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
            {
                return string.Empty;
            }

            return string.Join(", ", text.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0)
                .Select(a => a.IndexOf('<') > 0 ? a.Substring(0, a.IndexOf('<')).Trim().Trim('"') : a.Trim('<', '>')));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
