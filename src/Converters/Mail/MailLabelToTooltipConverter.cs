/*
 * Builds the tooltip text for a message's label mark from its labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A message's labels to the label mark's tooltip: their names, one a line; null without labels.</summary>
    public class MailLabelToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a sequence of labels, null included, leaves names null.
            var names = (value as IEnumerable<MailLabel>)?.Select(l => l.Name).ToList();
            // Null with nothing to list, so no tooltip appears. Labels "Work" and "Urgent" give
            // two lines in that order.
            return names == null || names.Count == 0 ? null : string.Join(Environment.NewLine, names);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
