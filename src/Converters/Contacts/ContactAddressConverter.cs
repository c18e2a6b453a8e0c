/*
 * Turns a ContactAddress into multi-line display text, or into a Visibility that collapses when
 * that text would be empty. Convert picks the output by the binding's target type, and both paths
 * go through BuildAddressText. ProvideValue returns the instance, so the converter can be used
 * directly as a XAML markup extension. Conversion back is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Contacts
{
    public class ContactAddressConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For a Visibility target the text is built only to test whether it is empty, so any
            // value that is not an address, or an address with every part empty, collapses.
            if (targetType == typeof(System.Windows.Visibility))
            {
                if (string.IsNullOrEmpty(BuildAddressText(value)))
                {
                    return System.Windows.Visibility.Collapsed;
                }

                return System.Windows.Visibility.Visible;
            }

            return BuildAddressText(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private string BuildAddressText(object value)
        {
            var contactAddress = value as Types.Contacts.ContactAddress;

            if (contactAddress != null)
            {
                var lines = new List<string>();

                if (!string.IsNullOrEmpty(contactAddress.Street()))
                    lines.Add(contactAddress.Street());

                // State and country share one line joined by a dot, written when either is
                // present; with only a country of "KR" the line reads ".KR".
                if (!string.IsNullOrEmpty(contactAddress.State()) || !string.IsNullOrEmpty(contactAddress.Country()))
                {
                    lines.Add(contactAddress.State() + "." + contactAddress.Country());
                }

                // The lines are street, state and country, city, then zip, each on its own line,
                // and empty parts are skipped.
                if (!string.IsNullOrEmpty(contactAddress.City()))
                    lines.Add(contactAddress.City());

                if (!string.IsNullOrEmpty(contactAddress.Zip()))
                    lines.Add(contactAddress.Zip());

                return String.Join(Environment.NewLine, lines);
            }
            else
            {
                return string.Empty;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
