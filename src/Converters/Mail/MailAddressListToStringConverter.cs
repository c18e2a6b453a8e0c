/*
 * Joins a collection of MailAddress values into one string separated by vertical bars, using each
 * address's full form; two addresses give "first|second". Any value that is not such a collection,
 * including null, becomes an empty string, and conversion back is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Mail;

namespace LanvaNo.Converters.Mail
{
    public class MailAddressListToStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var address = value as ICollection<MailAddress>;

            if (address != null)
            {
                return String.Join("|", address.Select(x => x.AddressFull()));
            }

            return String.Empty;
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
