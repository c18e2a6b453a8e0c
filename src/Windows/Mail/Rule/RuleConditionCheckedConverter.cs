/*
 * Turns a map from mail filter types to selection flags into a checkbox state for the one
 * FilterType set in XAML. Because ProvideValue returns the instance, each XAML usage gets its own
 * converter with its own FilterType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Controls;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Mail.Rule
{
    public partial class RuleConditionCheckedConverter : MarkupExtension, IValueConverter
    {
        public MailFilterType? FilterType { get; set; }
        Dictionary<MailFilterType, bool> bindingMap;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Dictionary<MailFilterType, bool> map)
            {
                bindingMap = map;
                // The result is false when FilterType is unset, the value is not such a
                // dictionary, or the type has no entry in the map.
                if (FilterType is { } filterType)
                {
                    if (map.TryGetValue(filterType, out bool isSelected))
                    {
                        return isSelected;
                    }
                }
            }

            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
