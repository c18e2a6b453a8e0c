/*
 * Turns a tree node into a flag for the new-mail menu entry: true only when the node holds a
 * folder, ItemType is "NewMail" and the folder's underlying Folder reports ItemUsable.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Mail;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace LanvaNo.Controls.Mail
{
    public class MailAccountTreeMenuItemToBooleanConverter : MarkupExtension, IValueConverter
    {
        public string ItemType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeListNode node = value as TreeListNode;
            if (node == null)
                return false;

            // Account nodes and any other content fail this cast and give false.
            var folder = node.Content as MailFolderVM;
            if (folder == null)
                return false;

            // Any other ItemType yields false, even for a usable folder.
            if (ItemType != "NewMail")
                return false;

            if (folder.Folder.ItemUsable)
                return true;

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
