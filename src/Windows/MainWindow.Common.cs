/*
 * Lets XAML use a badge-visibility multi-value converter inline: ProvideValue returns the same
 * instance, and converting back to source values is refused with an exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Windows
{
    public partial class MainWindowMailMenuBadgeVisiblityConverter : MarkupExtension, IMultiValueConverter
    {
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
