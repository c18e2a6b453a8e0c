/*
 * Makes a project tree item bold only when the project is shared in some way and has unread chat
 * badges. Index 0 must hold a ProjectItem and index 3 an int badge count, and any other shape
 * falls back to normal weight. For example, a shared project with a count of 2 is bold, but with a
 * count of 0 it is normal.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Transaction.Project;
using LanvaNo.Types.Project;

namespace LanvaNo.Converters.Project
{
    public class ProjectTreeFontWeightConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is ProjectItem projectItem) || !(values[3] is int chatBadgeCount))
                return FontWeights.Normal;

            if (projectItem.SharingStatus() == SharingStatus.None || chatBadgeCount <= 0)
                return FontWeights.Normal;

            return FontWeights.Bold;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
