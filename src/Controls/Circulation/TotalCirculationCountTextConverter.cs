/*
 * A value converter usable directly as a XAML markup extension, since ProvideValue returns the
 * instance itself. It is one-way only, because ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
namespace LanvaNo.Controls.Circulation
{
    public partial class TotalCirculationCountTextConverter : MarkupExtension, IValueConverter
    {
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
