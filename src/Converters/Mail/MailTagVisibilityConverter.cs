using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Mail
{
    /// <summary>
    /// Shows a mail's tags only when it has any.
    /// </summary>
    public class MailTagVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Visible for a collection with at least one item (a non-empty text counts too); null or
        /// anything else collapses.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable items && items.GetEnumerator().MoveNext())
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
