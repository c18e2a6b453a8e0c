using System;
using System.Globalization;
using System.Linq;

namespace LanvaNo.Controls.Mail
{
    public partial class UnreadCountDisplayConverter
    {
        /// <summary>The unread count (the first value) as the tree shows it: nothing when there is none.</summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var count = values?.OfType<int>().FirstOrDefault() ?? 0;
            return count > 0 ? count.ToString(culture) : string.Empty;
        }
    }
}
