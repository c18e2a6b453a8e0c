using System;
using System.IO;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A file attached to a mail: its name, type and contents, or the file on this machine that
    /// holds it (LocalPath).
    /// </summary>
    public class MailAttachment
    {
        public string Name { get; set; }

        public string FileName { get => Name; set => Name = value; }

        public string ContentType { get; set; }

        public byte[] Data { get; set; }

        public long Size => Data?.LongLength ?? 0;

        public string LocalPath { get; set; }

        /// <summary>The title of the dialog that saves the attachment.</summary>
        public string Title => Name;

        /// <summary>A save dialog's filter: all files, then the attachment's own kind (empty without an extension).</summary>
        public string Filter
        {
            get
            {
                var extension = Path.GetExtension(Name ?? "");
                return string.IsNullOrEmpty(extension) ? "" : $"*.*|*.*|*{extension}|*{extension}";
            }
        }
    }

    /// <summary>
    /// Asks for the file that an attachment is opened from: FilePath is proposed, FileData holds
    /// the attachment's contents unless the handler gives others.
    /// </summary>
    public class MailAttachmentGetTempFilePathEventArgs : EventArgs
    {
        public MailAttachmentGetTempFilePathEventArgs(MailAttachment attachment, string filePath)
        {
            Attachment = attachment;
            FilePath = filePath;
            FileData = attachment.Data;
        }

        public MailAttachment Attachment { get; }

        public string FilePath { get; set; }

        public byte[] FileData { get; set; }
    }
}
