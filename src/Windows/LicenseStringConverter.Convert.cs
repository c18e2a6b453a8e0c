using System;
using System.Globalization;
using Jaldevo.App.User;

namespace LanvaNo.Windows
{
    public partial class LicenseStringConverter
    {
        /// <summary>Shows a licence as its kind and the day it ends; anything else as nothing.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not License license)
                return string.Empty;
            return string.Format(culture, IsTrial(license) ? "Trial until {0:d}" : "Licensed until {0:d}", license.Expires);
        }
    }
}
