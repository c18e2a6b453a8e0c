/*
 * Decides whether the attachment column appears, from the folder type bound to it.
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
    /// <summary>A folder's type to the attachment column's visibility: shown for a folder, hidden without one.</summary>
    public class MailFolderTypeToAttachmentVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any MailFolderType member gives Visible; null or any other type gives Collapsed,
            // which takes no layout space.
            return value is MailFolderType ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
