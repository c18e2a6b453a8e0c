/*
 * Turns a map from rule action types to selection flags into a checkbox state for the one
 * ActionType set in XAML. Because ProvideValue returns the instance, each XAML usage gets its own
 * converter with its own ActionType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Mail.Rule
{
    public partial class RuleActionCheckedConverter : MarkupExtension, IValueConverter
    {
        public RuleActionType? ActionType { get; set; }
        Dictionary<RuleActionType, bool> bindingMap;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Dictionary<RuleActionType, bool> map)
            {
                bindingMap = map;
                // The result is false when ActionType is unset, the value is not such a
                // dictionary, or the type is missing from the map.
                if (ActionType is { } type)
                {
                    if (map.TryGetValue(type, out bool isSelected))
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
