/*
 * Turns a message's attachments into the short type marks shown in the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LanvaNo.Types.Mail;

namespace LanvaNo.Converters.Mail
{
    /// <summary>A message's attachments to the list's file-type marks: each attachment's extension, upper case.</summary>
    public class FileTypeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a sequence of attachments, null included, gives an empty list.
            // Only the last extension counts, without its dot: "a.tar.gz" gives "GZ", and a
            // nameless or extensionless file gives "".
            return (value as IEnumerable<MailAttachment>)?.Select(a => Path.GetExtension(a.Name ?? string.Empty).TrimStart('.').ToUpperInvariant()).ToList()
                ?? new List<string>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
