/*
 * Decides whether a label-removal menu item is shown. For a grid cell menu, it is true only when
 * some selected message has at least one label; for anything else it is true. ProvideValue returns
 * the instance itself, so XAML can use it inline.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// 选中的项目中有设置过标签 则设置为可见
    /// </summary>
    public class RemoveLabelMenuItemVisibleConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region grid
            if (value is GridCellMenuInfo cellInfo)
            {
                IList arr = cellInfo.View?.DataControl?.SelectedItems;
                List<MessageBaseVM> selectedItems = arr?.Cast<MessageBaseVM>().ToList();
                // Yields null when the view, data control or selection is missing, and false when
                // nothing is selected.
                return selectedItems?.Any(i => i.Labels.Any());
            }
            #endregion
            // Any value that is not a grid cell menu leaves the item visible.
            return true;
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
