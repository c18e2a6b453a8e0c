/*
 * Shows a message read from an .eml file: nothing is read until LoadMailBodyAsync parses the file,
 * collects the body text, calendar text and decoded attachments into one MailMessageBody, and
 * announces the new subject. Until then Subject falls back to the file name and MailBody is null.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.EmlFile
{
    /// <summary>A message opened from an .eml file on this machine, read as the file holds it.</summary>
    public class EmlFileVM : MessageBaseVM
    {
        private MimeMessage message;
        private MailMessageBody body;

        public EmlFileVM(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        /// <summary>
        /// Falls back to the file's name without its extension while the file is unread or has no
        /// subject.
        /// </summary>
        public string Subject => message?.Subject ?? Path.GetFileNameWithoutExtension(FilePath);

        public override MailMessageBody MailBody => body;

        /// <summary>Reads the file: headers, body (HTML where there is one, decoded with the given charset or its own) and attachments.</summary>
        public override async Task LoadMailBodyAsync(string charsetName = null)
        {
            message = await MimeMessage.LoadAsync(FilePath);
            // HTML parts sort before plain ones, and OrderBy keeps document order among equals, so
            // the first HTML body part wins.
            var part = message.BodyParts.OfType<TextPart>().Where(text => !text.IsAttachment && !text.ContentType.IsMimeType("text", "calendar"))
                .OrderBy(text => text.IsHtml ? 0 : 1).FirstOrDefault();
            var attachments = new System.Collections.Generic.List<MailAttachment>();
            foreach (var attachment in message.Attachments.OfType<MimePart>())
            {
                using var stream = new MemoryStream();
                // Decodes the transfer encoding so Data holds the attachment's own bytes.
                await attachment.Content.DecodeToAsync(stream);
                attachments.Add(new MailAttachment { Name = attachment.FileName, ContentType = attachment.ContentType.MimeType, Data = stream.ToArray() });
            }
            body = new MailMessageBody
            {
                From = message.From.ToString(),
                Subject = message.Subject,
                Html = part == null ? "" : charsetName == null ? part.Text : part.GetText(System.Text.Encoding.GetEncoding(charsetName)),
                IsHtml = part?.IsHtml ?? false,
                Charset = charsetName ?? part?.ContentType.Charset,
                CalendarText = message.BodyParts.OfType<TextPart>().FirstOrDefault(text => text.ContentType.IsMimeType("text", "calendar"))?.Text,
                Attachments = attachments,
            };
            // Subject now comes from the parsed header instead of the file name.
            RaisePropertyChanged(nameof(Subject));
        }
    }
}
