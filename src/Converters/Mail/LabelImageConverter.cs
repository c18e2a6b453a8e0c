/*
 * Picks the tag image for a mail label. A MailLabel gets the named tag image tinted with the
 * label's colour, while anything else, including null, gets the untinted image. The converter is
 * one-way and returns itself as its markup extension value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    public partial class LabelImageConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mailLabel = value as Types.Mail.MailLabel;

            if (mailLabel != null)
            {
                // The third argument is text fetched from the string resources by number.
                return NamedImages.LoadTintedImage("LabelTagImage", mailLabel.Color, StringResourceLoader.GetString(12627));
            }
            else
            {
                return NamedImages.LoadImage("LabelTagImage", null);
            }            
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
