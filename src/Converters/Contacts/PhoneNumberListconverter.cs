/*
 * Renders a bound list of PhoneNumber entries either as comma-joined text or as a Visibility,
 * depending on the binding's target type. ProvideValue returns the instance so the converter can
 * be used inline in XAML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Converters.Contacts
{
    public class PhoneNumberListConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than Visibility receives the joined string.
            if (targetType == typeof(Visibility)) return ResolveVisibility(value);
            else return JoinPhoneNumbers(value);
        }

        private Visibility ResolveVisibility(object value)
        {
            var source = value as IList<PhoneNumber>;

            if (source == null) return Visibility.Hidden;
            if (source.Count == 0) return Visibility.Hidden;

            var first = source[0];

            // Only a lone blank entry hides the list, so two blank entries still give Visible.
            if (source.Count == 1)
            {
                if (string.IsNullOrEmpty(first.Label) && string.IsNullOrEmpty(first.Number)) return Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        private string JoinPhoneNumbers(object value)
        {
            var source = value as IList<PhoneNumber>;

            if (source == null) return string.Empty;

            // Concatenating Label and Number drops entries where both are null or empty. An entry
            // with only a number yields a leading space, e.g. " 123".
            var selected = source
                .Where(x => !string.IsNullOrEmpty(x.Label + x.Number))
                .Select(x => x.Label + " " + x.Number);

            return string.Join(",", selected);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
