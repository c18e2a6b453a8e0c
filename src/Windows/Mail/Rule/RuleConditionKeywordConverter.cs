/*
 * Finds the keyword of the filter in a bound collection whose type matches the FilterType set in
 * XAML, and returns it as text. Because ProvideValue returns the instance, each XAML usage gets
 * its own converter.
 */
using LanvaNo.Types.Mail;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Windows.Mail.Rule
{
    public partial class RuleConditionKeywordConverter : MarkupExtension, IValueConverter
    {
        public MailFilterType? FilterType { get; set; }
        ObservableCollection<MailFilter> bindingFilters;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ObservableCollection<MailFilter> filters)
            {
                bindingFilters = filters;

                if (FilterType is MailFilterType type)
                {
                    // SingleOrDefault throws if two filters share this type. No match, a null
                    // keyword or an unset FilterType each give an empty string.
                    MailFilter filter = filters.SingleOrDefault(f => f.FilterType == FilterType);
                    return filter?.Keyword ?? string.Empty;
                }
            }

            return string.Empty;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
