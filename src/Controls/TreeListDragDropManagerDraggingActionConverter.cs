/*
 * Multi-binding converter that returns the second string instead of the first when the third value
 * is true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls
{
    public class TreeListDragDropManagerDraggingActionConverter : MarkupExtension, IMultiValueConverter
    {
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// values[0] is the fallback; if it isn't a string, the result is null and the other
			// values are not read.
			string ifFalse = values[0] as string;
			if (ifFalse == null)
				return null;
			string ifTrueValue = values[1] as string;
			if (ifTrueValue == null)
				return ifFalse;
			object objValue = values[2];
			if (objValue is bool)
				return (!string.IsNullOrEmpty(ifTrueValue) && (bool)objValue) ? ifTrueValue : ifFalse;
            return ifFalse;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
			throw new NotSupportedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Returning itself lets the converter be written inline in XAML markup.
			return this;
		}
    }
}
