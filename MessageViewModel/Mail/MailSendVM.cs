using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The mail being written in the send window: sender, recipients, subject, body, importance,
    /// attachments and signature; a reply or forward quotes its original. Drafts are kept in the
    /// account's Drafts folder; a sent mail goes out through the account's SMTP server and is
    /// stored in its Sent folder.
    /// </summary>
    public partial class MailSendVM : ViewModelBase
    {
        private MailSenderViewItem sender;
        private MailAddress from;
        private MailAddress replyTo;
        private readonly bool senderGiven;
        private string subject;
        private string htmlContent = "";
        private ImportanceType importanceType;
        private Signature signature;
        /// <summary>Whether HtmlContent is the editor's text, which holds the signature (TakeEditorHtml).</summary>
        private bool signatureInContent;
        private bool isSending;

        public MailSendVM(List<MailAccountVM> onlineAccountVMList, MailAccountVM accountVM)
        {
            OnlineAccounts = onlineAccountVMList ?? new List<MailAccountVM>();
            var defaultSenderSid = OptionStore.Load<MailComposeSettings>("MailCompose").DefaultSenderSid;
            Senders = OnlineAccounts.Select(a => new MailSenderViewItem(a)).ToList();
            senderGiven = accountVM != null;
            Sender = SenderFor(accountVM ?? OnlineAccounts.FirstOrDefault(a => a.MailAccount.Sid == defaultSenderSid) ?? OnlineAccounts.FirstOrDefault());
            Signatures = OptionStore.Load<List<Signature>>("Signatures");
            // The default signature (the first of the options' list) goes into a new mail.
            signature = Signatures.FirstOrDefault();
            foreach (var list in new[] { MailTo, MailCc, BccList })
                list.CollectionChanged += (s, e) => OnContentChanged();
            Attachments.CollectionChanged += (s, e) => OnContentChanged();
            IsModified = false;
        }

        public event EventHandler ContentChanged;

        public event EventHandler SignatureChanged;

        public List<MailAccountVM> OnlineAccounts { get; }

        /// <summary>The accounts offered as the sender.</summary>
        public List<MailSenderViewItem> Senders { get; }

        /// <summary>The account the mail is sent from (the From choice); choosing it sets From to its address.</summary>
        public MailSenderViewItem Sender
        {
            get => sender;
            set
            {
                if (!SetProperty(ref sender, value))
                    return;
                From = value == null ? null : new MailAddress { DisplayName = value.DisplayName, Email = value.EmailAddress };
                RaisePropertyChanged(nameof(FromEmailAddress));
                OnContentChanged();
            }
        }

        public MailAccountVM SenderAccount => Sender?.AccountVM;

        /// <summary>The From header: the sender's address with the name shown for it.</summary>
        public MailAddress From { get => from; set => SetProperty(ref from, value); }

        /// <summary>Where replies go, when not to From.</summary>
        public MailAddress ReplyTo { get => replyTo; set => SetProperty(ref replyTo, value); }

        /// <summary>The sender's address; choosing one picks the account that owns it.</summary>
        public string FromEmailAddress
        {
            get => Sender?.EmailAddress;
            set => Sender = value == null ? null : Senders.FirstOrDefault(s => string.Equals(s.EmailAddress, value, StringComparison.OrdinalIgnoreCase)) ?? Sender;
        }

        /// <summary>The From option dialog's OK: the sender account, the From name and address, and Reply-To.</summary>
        public void SetFromInfo(MailSenderViewItem sender, MailAddress from, MailAddress replyTo)
        {
            Sender = sender;
            From = from;
            ReplyTo = string.IsNullOrWhiteSpace(replyTo?.Email) ? null : replyTo;
            OnContentChanged();
        }

        private MailSenderViewItem SenderFor(MailAccountVM accountVM)
            => accountVM == null ? null : Senders.FirstOrDefault(s => s.AccountVM == accountVM) ?? new MailSenderViewItem(accountVM);

        public ObservableCollection<MailAddress> MailTo { get; } = new ObservableCollection<MailAddress>();

        public ObservableCollection<MailAddress> ToRecipients => MailTo;

        public ObservableCollection<MailAddress> MailCc { get; } = new ObservableCollection<MailAddress>();

        public ObservableCollection<MailAddress> BccList { get; } = new ObservableCollection<MailAddress>();

        public bool CcIsVisible => MailCc.Any() || BccList.Any();

        public string Subject { get => subject; set { if (SetProperty(ref subject, value)) OnContentChanged(); } }

        /// <summary>What the user writes, as HTML.</summary>
        public string HtmlContent { get => htmlContent; set { if (SetProperty(ref htmlContent, value ?? "")) OnContentChanged(); } }

        /// <summary>The original of a reply or forward, quoted under the body.</summary>
        public string ReferenceHtml { get; private set; }

        public ImportanceType ImportanceType { get => importanceType; set { if (SetProperty(ref importanceType, value)) OnContentChanged(); } }

        /// <summary>The files attached, by path.</summary>
        public ObservableCollection<string> Attachments { get; } = new ObservableCollection<string>();

        public List<Signature> Signatures { get; private set; }

        /// <summary>The signature put under the body; null for none.</summary>
        public Signature Signature
        {
            get => signature;
            set
            {
                if (SetProperty(ref signature, value))
                    UpdateSignature(value);
            }
        }

        public bool UseSignature => Signature != null;

        public string SignatureText => Signature?.Contents;

        public bool IsModified { get; set; }

        public bool IsSending { get => isSending; set => SetProperty(ref isSending, value); }

        /// <summary>The draft this mail was last saved as (its IMAP id in the Drafts folder).</summary>
        public string DraftSid { get; internal set; }

        /// <summary>The recipients that are no mail address, found by the last check before sending.</summary>
        public List<string> InvalidAddresses { get; private set; } = new List<string>();

        private string inReplyTo;
        private List<string> references = new List<string>();

        public void UpdateMailPriority(ImportanceType value) => ImportanceType = value;

        public void UpdateSignature(Signature value)
        {
            signature = value;
            RaisePropertyChanged(nameof(Signature));
            OnContentChanged();
            SignatureChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Reads the signatures again (after the signature window), keeping the chosen one where it still stands.</summary>
        public void RefreshSignature()
        {
            var id = Signature?.Id;
            Signatures = OptionStore.Load<List<Signature>>("Signatures");
            RaisePropertyChanged(nameof(Signatures));
            UpdateSignature(Signatures.FirstOrDefault(s => s.Id == id));
        }

        public void AddAttachments(IEnumerable<string> files)
        {
            foreach (var file in files.Where(f => !Attachments.Contains(f)))
                Attachments.Add(file);
        }

        public void RemoveAttachment(string file) => Attachments.Remove(file);

        /// <summary>Adds typed addresses ("a@b.c; Name &lt;d@e.f&gt;") to a recipient list; a malformed one is kept, to be flagged.</summary>
        public static void AddAddresses(ICollection<MailAddress> list, string text)
        {
            foreach (var part in (text ?? "").Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var address = MailboxAddress.TryParse(part, out var mailbox) && IsEmailAddress(mailbox.Address)
                    ? new MailAddress { DisplayName = mailbox.Name, Email = mailbox.Address }
                    : new MailAddress { Email = part };
                if (!list.Any(a => string.Equals(a.Email, address.Email, StringComparison.OrdinalIgnoreCase)))
                    list.Add(address);
            }
        }

        /// <summary>Whether the text is one mail address (local part, @, a domain with a dot).</summary>
        public static bool IsEmailAddress(string text)
            => text != null && Regex.IsMatch(text.Trim(), @"^[^@\s<>(),;:""\[\]]+@[^@\s<>(),;:""\[\]]+\.[^@\s<>(),;:""\[\].]+$");

        private void OnContentChanged()
        {
            IsModified = true;
            RaisePropertyChanged(nameof(CcIsVisible));
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Reply and forward

        /// <summary>A reply to the message (to its sender, with reply all to the others too), quoting it.</summary>
        public async Task Reply(MessageBaseVM messageVM, bool replyAll)
        {
            var message = messageVM as MailMessageVM;
            var original = await GetOriginalAsync(messageVM);
            if (!senderGiven && message != null)
                Sender = SenderFor(message.Folder.Account);
            var self = Sender?.EmailAddress;
            var replyTo = original.ReplyTo.Mailboxes.Any() ? original.ReplyTo.Mailboxes : original.From.Mailboxes;
            Add(MailTo, replyTo, null);
            if (replyAll)
            {
                Add(MailTo, original.To.Mailboxes, self);
                Add(MailCc, original.Cc.Mailboxes, self);
            }
            Subject = Prefixed("RE: ", original.Subject);
            inReplyTo = original.MessageId;
            references = original.References.ToList();
            if (original.MessageId != null)
                references.Add(original.MessageId);
            if (!OptionStore.Load<MailComposeSettings>("MailCompose").DoNotIncludeOriginalMessageForReply)
                ReferenceHtml = Quote(original);
            IsModified = false;
        }

        /// <summary>A forward of the message, quoting its text and carrying its attachments.</summary>
        public async Task Forward(MessageBaseVM messageVM)
        {
            var message = messageVM as MailMessageVM;
            var original = await GetOriginalAsync(messageVM);
            if (!senderGiven && message != null)
                Sender = SenderFor(message.Folder.Account);
            Subject = Prefixed("FW: ", original.Subject);
            ReferenceHtml = Quote(original);
            AddAttachments(await SaveAttachmentsAsync(original));
            IsModified = false;
        }

        /// <summary>The original of a reply or forward: an account's message from its folder, a project's mail as the project keeps it.</summary>
        private static Task<MimeMessage> GetOriginalAsync(MessageBaseVM messageVM) => messageVM is MailMessageVM message
            ? MailService.Instance.GetMessageAsync(message.Folder.Account.MailAccount, message.Folder.FullName, message.Sid)
            : ((Project.ProjectMessageVM)messageVM).GetMessageAsync();

        private static void Add(ICollection<MailAddress> list, IEnumerable<MailboxAddress> mailboxes, string except)
        {
            foreach (var mailbox in mailboxes.Where(m => !string.Equals(m.Address, except, StringComparison.OrdinalIgnoreCase)))
            {
                if (!list.Any(a => string.Equals(a.Email, mailbox.Address, StringComparison.OrdinalIgnoreCase)))
                    list.Add(new MailAddress { DisplayName = mailbox.Name, Email = mailbox.Address });
            }
        }

        private static string Prefixed(string prefix, string text)
        {
            text ??= "";
            return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? text : prefix + text;
        }

        /// <summary>The original's header lines and its text, as HTML quoted under the reply or forward.</summary>
        private static string Quote(MimeMessage original)
        {
            string Encode(string text) => WebUtility.HtmlEncode(text ?? "");
            var body = original.HtmlBody ?? Encode(original.TextBody).Replace("\r\n", "\n").Replace("\n", "<br>");
            return "<div>-----Original Message-----<br>"
                + "From: " + Encode(original.From.ToString()) + "<br>"
                + "Sent: " + Encode(original.Date.ToString("yyyy-MM-dd HH:mm")) + "<br>"
                + "To: " + Encode(original.To.ToString()) + "<br>"
                + (original.Cc.Count > 0 ? "Cc: " + Encode(original.Cc.ToString()) + "<br>" : "")
                + "Subject: " + Encode(original.Subject) + "</div>"
                + "<blockquote>" + body + "</blockquote>";
        }

        /// <summary>Saves the message's attachments into a folder of their own; returns their paths.</summary>
        private static async Task<List<string>> SaveAttachmentsAsync(MimeMessage message)
        {
            var folder = Path.Combine(Path.GetTempPath(), "lanvano-attachments", Guid.NewGuid().ToString("N"));
            var files = new List<string>();
            foreach (var part in message.Attachments.OfType<MimePart>())
            {
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, Path.GetFileName(part.FileName ?? "attachment"));
                using (var stream = File.Create(path))
                    await part.Content.DecodeToAsync(stream);
                files.Add(path);
            }
            return files;
        }

        #endregion

        #region Building, drafts and sending

        /// <summary>The body but the cards: the text, the signature, the quoted original, then the signature's footer.</summary>
        public string BodyHtml => BodyWith("");

        /// <summary>The body with the given HTML (the cards' content) under the text.</summary>
        private string BodyWith(string cardsHtml) => HtmlContent + cardsHtml + (UseSignature && !signatureInContent ? "<div class=\"signature\">" + SignatureText + "</div>" : "") + (ReferenceHtml ?? "") + Signature?.FooterContents;

        /// <summary>
        /// The mail as MIME, from what the window holds; the cards' content goes under the text.
        /// Given the editor's whole text (its signature and quote in it), that is the body.
        /// </summary>
        public MimeMessage BuildMessage(string editorHtml = null)
        {
            var message = new MimeMessage { Subject = Subject ?? "" };
            if (From != null)
                message.From.Add(new MailboxAddress(From.DisplayName ?? "", From.Email));
            if (ReplyTo != null)
                message.ReplyTo.Add(new MailboxAddress(ReplyTo.DisplayName ?? "", ReplyTo.Email));
            message.To.AddRange(Mailboxes(MailTo));
            message.Cc.AddRange(Mailboxes(MailCc));
            message.Bcc.AddRange(Mailboxes(BccList));
            message.Importance = ImportanceType == ImportanceType.High ? MessageImportance.High : ImportanceType == ImportanceType.Low ? MessageImportance.Low : MessageImportance.Normal;
            if (inReplyTo != null)
                message.InReplyTo = inReplyTo;
            foreach (var reference in references)
                message.References.Add(reference);
            var builder = new BodyBuilder { HtmlBody = editorHtml == null ? BodyWith(CardsHtml) : editorHtml + Signature?.FooterContents + CardsHtml };
            foreach (var file in Attachments)
                builder.Attachments.Add(file);
            message.Body = builder.ToMessageBody();
            return message;
        }

        private static IEnumerable<MailboxAddress> Mailboxes(IEnumerable<MailAddress> addresses)
            => addresses.Where(a => IsEmailAddress(a.Email)).Select(a => new MailboxAddress(a.DisplayName ?? "", a.Email));

        /// <summary>
        /// Saves the mail in the account's Drafts folder, in place of the draft it was saved as
        /// before, with what the editor holds (GetHtml) when the window hands it in. Returns false
        /// when there is no account or no Drafts folder.
        /// </summary>
        public async Task<bool> SaveDraftMailAsync(CancellationToken cancellationToken = default)
        {
            var drafts = SenderAccount?.GetFolder(MailFolderType.Drafts);
            if (drafts == null)
                return false;
            var message = BuildMessage(GetHtml == null ? null : await GetHtml());
            cancellationToken.ThrowIfCancellationRequested();
            var sid = await MailService.Instance.AppendAsync(SenderAccount.MailAccount, drafts.FullName, message);
            if (DraftSid != null)
                await MailService.Instance.DeleteMessagesAsync(SenderAccount.MailAccount, drafts.FullName, new[] { DraftSid });
            DraftSid = sid;
            IsModified = false;
            return true;
        }

        public Task SaveDraftMessage() => SaveDraftMailAsync();

        /// <summary>Opens a saved draft for editing again; saving it later replaces it.</summary>
        public async Task LoadDraftAsync(MailMessageVM draft)
        {
            var message = await MailService.Instance.GetMessageAsync(draft.Folder.Account.MailAccount, draft.Folder.FullName, draft.Sid);
            Sender = SenderFor(draft.Folder.Account);
            From = message.From.Mailboxes.Select(m => new MailAddress { DisplayName = m.Name, Email = m.Address }).FirstOrDefault() ?? From;
            ReplyTo = message.ReplyTo.Mailboxes.Select(m => new MailAddress { DisplayName = m.Name, Email = m.Address }).FirstOrDefault();
            Add(MailTo, message.To.Mailboxes, null);
            Add(MailCc, message.Cc.Mailboxes, null);
            Add(BccList, message.Bcc.Mailboxes, null);
            Subject = message.Subject;
            // The saved body already holds its signature and quote.
            signature = null;
            ReferenceHtml = null;
            HtmlContent = message.HtmlBody ?? WebUtility.HtmlEncode(message.TextBody ?? "");
            ImportanceType = message.Importance == MessageImportance.High ? ImportanceType.High : message.Importance == MessageImportance.Low ? ImportanceType.Low : ImportanceType.Normal;
            inReplyTo = message.InReplyTo;
            references = message.References.ToList();
            AddAttachments(await SaveAttachmentsAsync(message));
            DraftSid = draft.Sid;
            IsModified = false;
        }

        /// <summary>
        /// Checks the recipients: at least one, and each a mail address. A malformed one is listed
        /// in InvalidAddresses and refused.
        /// </summary>
        public void PrepareSend()
        {
            InvalidAddresses = MailTo.Concat(MailCc).Concat(BccList).Where(a => !IsEmailAddress(a.Email)).Select(a => a.Email).ToList();
            RaisePropertyChanged(nameof(InvalidAddresses));
            if (InvalidAddresses.Any())
                throw new InputInvalidException("Invalid address: " + string.Join(", ", InvalidAddresses));
            if (!MailTo.Concat(MailCc).Concat(BccList).Any())
                throw new InputInvalidException("No recipient");
            if (SenderAccount == null)
                throw new InputInvalidException("No sender");
        }

        /// <summary>
        /// Sends the mail through the sender account's SMTP server, stores it in the Sent folder,
        /// takes its draft out of Drafts and marks its cards sent.
        /// </summary>
        public async Task SendMailAsync()
        {
            PrepareSend();
            IsSending = true;
            try
            {
                var message = BuildMessage();
                await MailService.Instance.SendAsync(SenderAccount.MailAccount, message);
                var sent = SenderAccount.GetFolder(MailFolderType.Sent);
                if (sent != null)
                    await MailService.Instance.AppendAsync(SenderAccount.MailAccount, sent.FullName, message);
                await DeleteDraftAsync();
                MarkCardsSent();
                IsModified = false;
            }
            finally
            {
                IsSending = false;
            }
        }

        /// <summary>Takes the mail's saved draft out of the account's Drafts folder, once the mail went out.</summary>
        public async Task DeleteDraftAsync()
        {
            var drafts = SenderAccount?.GetFolder(MailFolderType.Drafts);
            if (DraftSid != null && drafts != null)
                await MailService.Instance.DeleteMessagesAsync(SenderAccount.MailAccount, drafts.FullName, new[] { DraftSid });
            DraftSid = null;
        }

        #endregion
    }
}
