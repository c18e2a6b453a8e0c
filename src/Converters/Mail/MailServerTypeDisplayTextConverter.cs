/*
 * Turns a mail server type value into display text through its ToString, and returns itself from
 * ProvideValue so XAML can use it directly as a markup extension.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Mail {
    public partial class MailServerTypeDisplayTextConverter : MarkupExtension, IValueConverter {
        /// <summary>
        /// The mail server type's name, for example "Imap"; null stays null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way only: writing the display text back to the source raises
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;
        }
    }
}
