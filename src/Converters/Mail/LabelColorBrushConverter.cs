using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>
    /// A brush of a mail label's colour.
    /// </summary>
    public class LabelColorBrushConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// A frozen solid brush of the label's colour; anything that is not a label gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Types.Mail.MailLabel mailLabel)
            {
                var color = mailLabel.Color;
                var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
                brush.Freeze();
                return brush;
            }

            return null;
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
