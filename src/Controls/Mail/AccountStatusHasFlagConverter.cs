/*
 * Acts as a one-way value converter that can be placed straight into markup, where it provides
 * itself; any attempt to convert back throws NotSupportedException.
 */
using LanvaNo.Types.Mail;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls.Mail
{
    public partial class AccountStatusHasFlagConverter : MarkupExtension, IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning this instance means the markup use needs no separate resource declaration.
            return this;
        }
    }
}
