using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>
    /// A message's priority (MimeKit's <c>MessagePriority</c>/<c>XMessagePriority</c>, or their names) to
    /// the list's priority mark: urgent or high to high, non-urgent or low to low, else normal.
    /// </summary>
    public class MailPriorityToHighPriorityMarkTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case "Urgent":
                case "High":
                case "Highest":
                    return MailHighPriorityType.AlwayHigh;
                case "NonUrgent":
                case "Low":
                case "Lowest":
                    return MailHighPriorityType.AlwayLow;
                default:
                    return MailHighPriorityType.AlwayNormal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
