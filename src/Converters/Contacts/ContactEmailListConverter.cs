/*
 * Shows a bound list of email strings as one comma-separated line, dropping null and empty
 * entries. A value that is not an IList<string>, including null, yields an empty string; for
 * example ["a", "", "b"] gives "a,b". The converter is one-way and serves as its own markup
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Contacts
{
    public class ContactEmailListConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mailAddress = value as IList<string>;

            if (mailAddress != null)
            {
                return string.Join(",", mailAddress.Where(x => string.IsNullOrEmpty(x) == false));
            }

            return string.Empty;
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
