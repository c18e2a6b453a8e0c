using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Schedule;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// Reading a message and the jobs on it: its headers, body and attachments from the server,
    /// read/unread, star, labels, delete to Trash, spam to Junk, move and copy, its thread and its
    /// source.
    /// </summary>
    public partial class MailMessageVM
    {
        private string body;
        private bool isHtmlBody;

        /// <summary>The whole message once read from the server.</summary>
        public MimeMessage Message { get; private set; }

        public bool IsRead => MailHeader.Read;

        public override bool Flagged => MailHeader.Flagged;

        public DateTime? ReceivedDate => MailHeader.ReceivedDate;

        public string From => Message?.From.ToString() ?? MailHeader.From?.AddressFull();

        public string To => Message?.To.ToString() ?? string.Join(", ", MailHeader.To.Select(to => to.AddressFull()));

        public string Cc => Message?.Cc.ToString();

        public string Body { get => body; private set => SetProperty(ref body, value); }

        public bool IsHtmlBody { get => isHtmlBody; private set => SetProperty(ref isHtmlBody, value); }

        public ObservableCollection<MailAttachment> Attachments { get; } = new ObservableCollection<MailAttachment>();

        /// <summary>The invitation the message carries (its calendar part's first event) once read; null without one.</summary>
        public ScheduleEvent Schedule => MailMessageAgendaReplyUtility.ParseSchedule(MailBody)?.Events.FirstOrDefault() is { } invitation
            ? ScheduleManagerVM.ToEvent(invitation, 0) : null;

        /// <summary>The messages of the folder in this message's thread, oldest first.</summary>
        public SortedObservableCollection<MessageBaseVM> ThreadMessageCollection { get; } = new SortedObservableCollection<MessageBaseVM>();

        public bool HasThreadMessages => ThreadMessageCollection.Count > 1;

        /// <summary>
        /// Reads the message from the server: headers, body (HTML where it has one, decoded with
        /// the given charset or its own) and attachments. A message deleted on the server
        /// meanwhile leaves the list, and MailKit's MessageNotFoundException is thrown.
        /// </summary>
        public override async Task LoadMailBodyAsync(string charsetName = null)
        {
            try
            {
                Message = await MailService.Instance.GetMessageAsync(Folder.Account.MailAccount, Folder.FullName, Sid);
            }
            catch (MailKit.MessageNotFoundException)
            {
                Folder.RemoveMessage(this);
                throw;
            }
            var part = Message.BodyParts.OfType<TextPart>().Where(text => !text.IsAttachment)
                .OrderBy(text => text.IsHtml ? 0 : 1).FirstOrDefault();
            IsHtmlBody = part?.IsHtml ?? false;
            Body = part == null ? "" : charsetName == null ? part.Text : part.GetText(GetEncoding(charsetName));
            Attachments.Clear();
            foreach (var attachment in Message.Attachments.OfType<MimePart>())
            {
                using var stream = new MemoryStream();
                await attachment.Content.DecodeToAsync(stream);
                Attachments.Add(new MailAttachment { Name = attachment.FileName, ContentType = attachment.ContentType.MimeType, Data = stream.ToArray() });
            }
            RaisePropertyChanged(nameof(From));
            RaisePropertyChanged(nameof(To));
            RaisePropertyChanged(nameof(Cc));
            RaisePropertyChanged(nameof(Schedule));
            if (!IsRead)
                await SetReadAsync(true);
        }

        private static System.Text.Encoding GetEncoding(string charsetName)
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            return System.Text.Encoding.GetEncoding(charsetName);
        }

        /// <summary>Writes the attachment to the given file.</summary>
        public Task SaveAttachmentAsync(MailAttachment attachment, string filePath) => File.WriteAllBytesAsync(filePath, attachment.Data);

        /// <summary>The message as the server keeps it (view source).</summary>
        public async Task<string> GetSourceAsync()
        {
            var message = Message ?? await MailService.Instance.GetMessageAsync(Folder.Account.MailAccount, Folder.FullName, Sid);
            using var stream = new MemoryStream();
            await message.WriteToAsync(stream);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public async Task SetReadAsync(bool read)
        {
            await MailService.Instance.SetReadAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid }, read);
            if (MailHeader.Read != read)
                Folder.UnreadCount = Math.Max(0, Folder.UnreadCount + (read ? -1 : 1));
            MailHeader.Read = read;
            RaisePropertyChanged(nameof(IsRead));
        }

        /// <summary>Stars the message (the IMAP flag \Flagged) or takes the star away.</summary>
        public override async Task SetFlaggedAsync(bool flagged)
        {
            await MailService.Instance.SetFlagsAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid }, flagged, MailKit.MessageFlags.Flagged);
            MailHeader.Flagged = flagged;
            RaisePropertyChanged(nameof(Flagged));
        }

        public async Task SetLabelAsync(MailLabel label, bool add)
        {
            await MailService.Instance.SetLabelAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid }, label.Id, add);
            MailHeader.Labels.Remove(label.Id);
            if (add)
                MailHeader.Labels.Add(label.Id);
            var shown = Labels.FirstOrDefault(item => item.Id == label.Id);
            if (add && shown == null)
                Labels.Add(label);
            else if (!add && shown != null)
                Labels.Remove(shown);
            RaisePropertyChanged(nameof(Labels));
        }

        /// <summary>Moves the message into the other folder and takes it off this folder's list.</summary>
        public async Task MoveToAsync(MailFolderVM destination)
        {
            await MailService.Instance.MoveAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid }, destination.FullName);
            Folder.RemoveMessage(this);
            if (!MailHeader.Read)
                destination.UnreadCount++;
        }

        public async Task CopyToAsync(MailFolderVM destination)
        {
            await MailService.Instance.CopyAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid }, destination.FullName);
            if (!MailHeader.Read)
                destination.UnreadCount++;
        }

        /// <summary>Moves the message to the account's Trash; in Trash (or without one) deletes it for good.</summary>
        public async Task DeleteAsync()
        {
            var trash = Folder.Account.GetFolder(MailFolderType.Trash);
            if (trash != null && trash != Folder)
            {
                await MoveToAsync(trash);
                return;
            }
            await MailService.Instance.DeleteMessagesAsync(Folder.Account.MailAccount, Folder.FullName, new[] { Sid });
            Folder.RemoveMessage(this);
        }

        /// <summary>Moves the message to the account's Junk folder.</summary>
        public Task SetSpamAsync()
        {
            var junk = Folder.Account.GetFolder(MailFolderType.Junk);
            return junk == null || junk == Folder ? Task.CompletedTask : MoveToAsync(junk);
        }

        /// <summary>Reads the folder's messages in this message's thread.</summary>
        public override async Task LoadThreadMessages()
        {
            var headers = await MailService.Instance.GetThreadAsync(Folder.Account.MailAccount, Folder.FullName, Sid);
            ThreadMessageCollection.Clear();
            foreach (var header in headers)
                ThreadMessageCollection.Add(header.Sid == Sid ? this : new MailMessageVM(header, Folder));
            RaisePropertyChanged(nameof(HasThreadMessages));
        }
    }
}
