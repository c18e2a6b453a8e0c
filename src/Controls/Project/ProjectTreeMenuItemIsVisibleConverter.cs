/*
 * Decides whether a context menu entry is visible for a tree node, based on the ItemType string
 * set in XAML. It checks the node and then each of its ancestors in turn. It returns true as soon
 * as one of them matches the requested kind, and false otherwise.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// プロジェクトツリーグリッドのコンテキストメニューの表示可否を判定します。
    /// </summary>
    public class ProjectTreeMenuItemIsVisibleConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// ツリーノードの要素タイプ
        /// </summary>
        public string ItemType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as TreeListNode;
            // The walk stops at the top node, whose ParentNode is null. A value that is not a
            // TreeListNode never enters the loop and gives false.
            while (data != null)
            {
                var rowData = data.Content;

                if (rowData is ProjectFolderVM folder)
                {
                    // "Folder" needs a folder with a non-root parent, and "Project" needs one
                    // directly under the root. A folder with no Parent matches neither, since null
                    // compares unequal to both true and false.
                    if (ItemType=="Folder" && folder.Parent?.IsRoot == false)
                    {
                        return true;
                    }
                   if(ItemType == "Project" && folder.Parent?.IsRoot == true)
                    {
                        return true;
                    }
                }
                // Ancestors count too. For example, an item inside a folder whose parent is the
                // root is visible for "Project" on the second pass of the loop. ItemType
                // comparisons are case-sensitive, and any other ItemType value always yields
                // false.
                if (ItemType == "Item" && rowData is ProjectItemVM item)
                {
                    return true;
                }
                data = data.ParentNode;
            }
            return false;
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
