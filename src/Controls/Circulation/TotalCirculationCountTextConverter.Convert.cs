using System;
using System.Globalization;

namespace LanvaNo.Controls.Circulation
{
    public partial class TotalCirculationCountTextConverter
    {
        /// <summary>The folder's total number of circulations as text; anything else shows nothing.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int count ? count.ToString("N0", culture) : string.Empty;
    }
}
