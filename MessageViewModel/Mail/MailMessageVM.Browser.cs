/*
 * Supplies the message view with one account message's parts: a fresh MailMessageBody built on
 * each read, the thread list, a memo kept on this machine, and the data a card links to. Memos and
 * scheduled replies are found in the store under GetHappenNo's key of account, folder path and
 * message id.
 */
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using MimeKit;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>What the message view asks of an account's message: its body, thread, memo and card link.</summary>
    public partial class MailMessageVM
    {
        public override SortedObservableCollection<MessageBaseVM> ThreadMessageList => ThreadMessageCollection;

        /// <summary>
        /// The message counts as the thread's first exactly when it has thread messages.
        /// </summary>
        public override bool IsFirstMessage => HasThreadMessages;

        /// <summary>
        /// Null until the MIME message is loaded; each read builds a new body object.
        /// </summary>
        public override MailMessageBody MailBody => Message == null ? null : new MailMessageBody
        {
            Html = Body,
            From = From,
            Subject = Subject,
            IsHtml = IsHtmlBody,
            Charset = Message.BodyParts.OfType<TextPart>().FirstOrDefault(text => !text.IsAttachment)?.ContentType.Charset,
            Attachments = Attachments.ToList(),
            CalendarText = Message.BodyParts.OfType<TextPart>().FirstOrDefault(part => part.ContentType.IsMimeType("text", "calendar"))?.Text,
            ReplyStatus = MailStore.Active.ScheduleReplies.TryGetValue(GetHappenNo(), out var reply) ? reply : null,
        };

        public override Task MarkAsRead() => IsRead ? Task.CompletedTask : SetReadAsync(true);

        /// <summary>
        /// Example: message 42 in folder INBOX of account a1 gives "a1/INBOX/42"; the key includes
        /// the folder path.
        /// </summary>
        public override string GetHappenNo() => Folder.Account.MailAccount.Sid + "/" + Folder.FullName + "/" + Sid;

        /// <summary>The address of the account that received the message.</summary>
        public string ReceiverEmailAddress => AccountEmailAddress;

        public bool CanEditMemo => true;

        public override string Memo => MailStore.Active.Memos.TryGetValue(GetHappenNo(), out var memo) ? memo : null;

        /// <summary>Keeps the memo on this machine; an empty memo takes it away.</summary>
        public Task SaveMemoAsync(string memo)
        {
            var store = MailStore.Active;
            // Null or empty removes the entry, so no empty memo is kept.
            if (string.IsNullOrEmpty(memo))
                store.Memos.Remove(GetHappenNo());
            else
                store.Memos[GetHappenNo()] = memo;
            store.Save();
            RaisePropertyChanged(nameof(Alarm));
            return Task.CompletedTask;
        }

        public override CardMailInfo CreateCardMailInfo() => new CardMailInfo
        {
            AccountSid = Folder.Account.MailAccount.Sid,
            MessageId = Message?.MessageId ?? MailHeader.MessageId ?? MailHeader.Sid,
        };
    }
}
