using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A flag to a column's editing permission; with the parameter "True" the flag is reversed (a read-only list allows no editing).</summary>
    public class TreeListDragDropManagerDraggingActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isSet = value is bool b && b;
            return string.Equals(parameter as string, "True", StringComparison.OrdinalIgnoreCase) ? !isSet : isSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
