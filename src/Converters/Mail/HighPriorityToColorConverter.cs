/*
 * Picks the brush that colours a message's priority mark in the list.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>The list's priority mark (or a message's priority, read as its mark) to its colour: high red, low blue, anything else grey.</summary>
    public class HighPriorityToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string first goes through MailPriorityToHighPriorityMarkTypeConverter, a new
            // instance each call. Its result then meets the same checks, so a string it does not
            // turn into a MailHighPriorityType ends grey.
            if (value is string priority)
            {
                value = new MailPriorityToHighPriorityMarkTypeConverter().Convert(priority, targetType, parameter, culture);
            }

            if (value is MailHighPriorityType type)
            {
                if (type == MailHighPriorityType.AlwayHigh)
                {
                    return Brushes.Red;
                }

                if (type == MailHighPriorityType.AlwayLow)
                {
                    return Brushes.SteelBlue;
                }
            }

            // Null, other types and every other enum member fall through to grey.
            return Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotSupportedException();
        }
    }
}
