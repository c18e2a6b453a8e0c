/*
 * Binds a password field through SealHelper. The view gets the string passed through CBCEncode2,
 * and values written back pass through CBCDecode2, both with
 * ConfigAppSettings.ApplicationSettings.
 */
using System;
using System.Windows.Markup;

namespace LanvaNo.Converters
{
    public class PasswordConverter : MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string originPWD)
            {
                return SealHelper.CBCEncode2(ConfigAppSettings.ApplicationSettings, originPWD);
            }
            // Non-string values, including null, produce null rather than an exception, and
            // ConvertBack behaves the same way.
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string encryptedPWD)
            {
                return SealHelper.CBCDecode2(ConfigAppSettings.ApplicationSettings, encryptedPWD);
            }
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
