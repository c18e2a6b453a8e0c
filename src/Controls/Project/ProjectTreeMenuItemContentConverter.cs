/*
 * Converts a bound ProjectItem into the caption for a project tree context menu entry: the
 * pull-out text when the item is shared, the share text when it is private. Any other value gives
 * an empty string. Being a markup extension, it can be written inline in XAML and supplies itself
 * as the converter; converting back is not supported.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Project;
using LanvaNo.Transaction.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// プロジェクトツリーグリッドのコンテキストメニューの表示内容を取得します。
    /// </summary>
    public class ProjectTreeMenuItemContentConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProjectItem rowData)
            {
                // Every status other than Private counts as shared here, so each non-private value
                // gets the pull-out caption.
                if (rowData.SharingStatus() != SharingStatus.Private)
                {
                    return Properties.Resources.StrMenuPullOutProject;
                }
                else
                {
                    return Properties.Resources.StrMenuShareProject;
                }
            }

            return string.Empty;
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
