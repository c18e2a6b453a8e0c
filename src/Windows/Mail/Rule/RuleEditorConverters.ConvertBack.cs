using LanvaNo.Types.Mail;
using System;
using System.Globalization;
using System.Linq;

namespace LanvaNo.Windows.Mail.Rule
{
    public partial class RuleActionCheckedConverter
    {
        /// <summary>Sets the action's flag in the bound map and hands the map back.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (bindingMap != null && ActionType is { } type)
                bindingMap[type] = value is true;
            return bindingMap;
        }
    }

    public partial class RuleConditionCheckedConverter
    {
        /// <summary>Sets the condition's flag in the bound map and hands the map back.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (bindingMap != null && FilterType is { } type)
                bindingMap[type] = value is true;
            return bindingMap;
        }
    }

    public partial class RuleConditionKeywordConverter
    {
        /// <summary>Puts the typed keyword into the bound conditions (an empty one takes the condition away).</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (bindingFilters != null && FilterType is MailFilterType type)
            {
                var filter = bindingFilters.SingleOrDefault(f => f.FilterType == type);
                var text = value as string;
                if (string.IsNullOrEmpty(text))
                {
                    if (filter != null)
                        bindingFilters.Remove(filter);
                }
                else if (filter != null)
                    filter.Keyword = text;
                else
                    bindingFilters.Add(new MailFilter { FilterType = type, Keyword = text });
            }
            return bindingFilters;
        }
    }
}
