/*
 * Multi-binding converter that asks a ProjectItemVM for the display name of an owner. The binding
 * must supply at least three values, with the view model at index 0 and the owner's user id as a
 * string at index 2. If either one is missing or has another type, the result is null.
 */
using LanvaNo.ViewModel.Project;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Converters.Project
{
    public class ProjectOwnerNameConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var projectItemVM = values[0] as ProjectItemVM;
            string ownerUserId = values[2] as string;

            if (projectItemVM == null || ownerUserId == null)
                return null;

            return projectItemVM.OwnerName(ownerUserId);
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
