/*
 * Reduces a message body to a single line of plain text for the list preview.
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
    /// <summary>A message body (HTML or text) to the list's one-line preview: tags dropped, entities decoded, spaces folded.</summary>
    public class MailBodyToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-string gives an empty preview.
            if (!(value is string body))
            {
                return string.Empty;
            }

            // Style and script blocks go first, with their content, since the general tag pass
            // would leave their text behind. The \1 makes the closing tag match the opening one,
            // and Singleline lets a block span lines.
            string text = Regex.Replace(body, @"<(style|script)[^>]*>.*?</\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Decoding after stripping keeps an escaped "&lt;b&gt;" as the text "<b>" instead of
            // removing it as a tag.
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            // For example, "<p>A&amp;B</p>\n<p>C</p>" becomes "A&B C".
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
