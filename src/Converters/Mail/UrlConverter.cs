/*
 * Turns bound text into an absolute Uri and a Uri back into text. Anything else becomes null in
 * both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A text to the absolute address it holds; anything else to null.</summary>
    public class UrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null through the cast and fails TryCreate. Relative text
            // such as "a/b" also fails, so both give null.
            return Uri.TryCreate(value as string, UriKind.Absolute, out Uri uri) ? uri : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // AbsoluteUri is the escaped, normalised form, so the text written back can differ
            // from the text first typed.
            return (value as Uri)?.AbsoluteUri;
        }
    }
}
