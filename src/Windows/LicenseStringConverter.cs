/*
 * One-way value converter usable inline as a XAML markup extension, since ProvideValue returns the
 * converter itself.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Jaldevo.App.User;

namespace LanvaNo.Windows
{
    public partial class LicenseStringConverter : MarkupExtension, IValueConverter
    {
        private static bool IsTrial(License license)
        {
            // A license whose validity spans exactly 20 days still counts as a trial; 20 days plus
            // one second does not.
            return license.Expires - license.Issued <= TimeSpan.FromDays(20);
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
