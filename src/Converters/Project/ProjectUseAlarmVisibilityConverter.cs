/*
 * Shows an element only for projects whose sharing status is anything other than None, reading the
 * status through the bound ProjectItemVM's ProjectItem. A null value, a value of another type and
 * an unshared project all collapse. The converter is one-way and is its own markup extension
 * value.
 */
using LanvaNo.Transaction.Project;
using LanvaNo.ViewModel.Project;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Project
{
    public class ProjectUseAlarmVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ProjectItemVM projectItemVM = value as ProjectItemVM;

            if (projectItemVM != null)
            {
                if (projectItemVM.ProjectItem.SharingStatus() != Types.Project.SharingStatus.None)
                    return Visibility.Visible;
            }

            return Visibility.Collapsed;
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
