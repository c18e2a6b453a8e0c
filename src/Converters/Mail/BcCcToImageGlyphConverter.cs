/*
 * Turns the way a mail reached the user into the short mark shown in the list row.
 */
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
    /// <summary>How the user was addressed (To, Cc, Bcc) to the list's mark: CC or BCC, nothing for To.</summary>
    public class BcCcToImageGlyphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value stays null here, matches neither name and so yields an empty string.
            string kind = value?.ToString();
            // The match ignores case and the mark is upper-cased: "cc" gives "CC", "Bcc" gives
            // "BCC", "To" gives "".
            return string.Equals(kind, "Cc", StringComparison.OrdinalIgnoreCase) || string.Equals(kind, "Bcc", StringComparison.OrdinalIgnoreCase)
                ? kind.ToUpperInvariant()
                : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotSupportedException();
        }
    }
}
