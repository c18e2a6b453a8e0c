/*
 * Decides whether a context menu entry is visible for a node of the mail account tree: ItemType
 * names the entry, and the answer depends on whether the node holds an account or a folder and
 * whether that account is active. Values that are not tree nodes give false, and the converter
 * only works one way.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Mail;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls.Mail
{
    public class MailAccountTreeMenuItemIsVisibleConverter : MarkupExtension, IValueConverter
    {
        public string ItemType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeListNode node = value as TreeListNode;
            if (node == null)
            {
                return false;
            }

            // Account nodes return inside this block, so folder entry kinds never match them; for
            // example, an inactive account shows the reconfigure entry but hides the delete entry.
            if (node.Content is MailAccountVM account)
            {
                if (ItemType == "ReconfigureAccount")
                {
                    if (!account.IsActive)
                    {
                        return true;
                    }
                }
                if (ItemType == "DeleteAccount")
                {
                    return account.IsActive;
                }
                return false;
            }

            // When the folder's account is active, this check fails and control falls through to
            // the final false.
            if (ItemType == "EmptyFolder")
            {
                if (node.Content is MailFolderVM folder && !folder.Account.IsActive)
                {
                    return true;
                }
            }

            if (ItemType == "UNREADABLE_ITEM_TYPE")
            {
                if (node.Content is MailFolderVM folderVM)
                {
                    return folderVM.Account.IsActive;
                }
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
