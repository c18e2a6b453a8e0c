/*
 * Summarizes a mail rule view model's filters for XAML bindings. Each filter becomes its type
 * label followed directly by its text. Filters are joined by the conjunction string, with a
 * placeholder when there are none. The converter returns itself from ProvideValue, so it can be
 * used inline in markup.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;

namespace LanvaNo.Windows.Mail.Rule
{
    public class RuleFilterStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mailRuleVM = value as MailRuleVM;
            if (mailRuleVM == null)
            {
                // Null or any value that is not a MailRuleVM yields an empty string.
                return string.Empty;
            }

            var filters = mailRuleVM.MailFilter.ToList();

            if (filters.Any())
            {
                return string.Join("并且", filters.Select(f => DescribeFilter(f)));
            }
            else
            {
                return "如果...";
            }
        }

        internal static string DescribeFilter(MailFilter filter)
        {
            // No separator is placed between the label and the text. A Subject filter with text
            // "报告" gives "主题报告".
            return $"{FilterTypeToText(filter.Type)}{filter.Text}";
        }

        internal static string FilterTypeToText(MailFilterType filterType)
        {
            if (filterType == MailFilterType.Subject)
            {
                return "主题";
            }
            else
            {
                // Every type other than Subject falls back to its enum member name, which is not
                // translated.
                return filterType.ToString();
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
