using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The send window's names for the compose view model (MailSendWindow), each mapped onto what
    /// the view model does already.
    /// </summary>
    public partial class MailSendVM
    {
        /// <summary>The HTML of the editor's header block, above the text.</summary>
        public string HeaderHtml { get; set; } = "";

        public bool IsContentChanged { get => IsModified; set => IsModified = value; }

        public bool IsCardContentChanged { get; set; }

        /// <summary>Opened from the address book (the window then saves no drafts on its own).</summary>
        public bool IsAddressBook { get; set; }

        public bool IsCanceledWithApplicationPreview { get; set; }

        /// <summary>Reads the editor's current HTML; the window hands it in.</summary>
        public Func<Task<string>> GetHtml { get; set; }

        public Func<Task<string>> HtmlProvider { get => GetHtml; set => GetHtml = value; }

        public event EventHandler CardContentUpdated;

        public double WindowWidth { get; private set; }

        public bool SignatureIsEnabled { get => UseSignature; set { if (!value) UpdateSignature(null); } }

        public string SignatureBeforeMessage { get; set; }

        public string SignatureAfterMessage { get; set; }

        /// <summary>Attachments go with the mail itself; none are uploaded apart.</summary>
        public bool IsUploadVisible => false;

        public Task UploadAttachmentsAsync() => Task.CompletedTask;

        public void RefreshWindowWidth(double width) => WindowWidth = width;

        public void UpdateSignature(Signature value, object source) => UpdateSignature(value);

        /// <summary>The sender changed: the signatures are read again.</summary>
        public void UpdateSignature() => RefreshSignature();

        public void ClearSelection() => RefreshSignature();

        public void LazyRefreshCard() => CardContentUpdated?.Invoke(this, EventArgs.Empty);

        public void LazyRefreshMailContent() => CardContentUpdated?.Invoke(this, EventArgs.Empty);

        public void EditCard(ICardItem cardItem, ICardItem targetCardItem)
        {
            var index = Cards.IndexOf(cardItem);
            if (index < 0)
                return;
            Cards[index] = targetCardItem;
            IsCardContentChanged = true;
            LazyRefreshCard();
        }

        public Task InitializeAsync(MessageBaseVM messageVM, bool replyAll) => Reply(messageVM, replyAll);

        /// <summary>A reply to a card's contact: the card's mail address is the recipient.</summary>
        public Task InitializeAsync(MessageBaseVM messageVM, CardContactInfo contactInfo)
        {
            AddAddresses(MailTo, contactInfo?.Mail);
            IsModified = false;
            return Task.CompletedTask;
        }

        public Task ForwardMessageBase(MessageBaseVM messageVM) => Forward(messageVM);

        /// <summary>What the mail holds now, to compare with what it held when it was opened.</summary>
        public async Task<MailSendData> GetSendData()
        {
            var html = GetHtml != null ? await GetHtml() : HtmlContent;
            string Join(IEnumerable<MailAddress> list) => string.Join(";", list.Select(a => a.DisplayName + "<" + a.Email + ">"));
            return new MailSendData(SenderAccount?.MailAccount.Sid, Join(MailTo), Join(MailCc), Join(BccList), Subject ?? "", html ?? "",
                ImportanceType, string.Join(";", Attachments), Signature?.Id, Cards.Count);
        }

        public Task<MailSendData> GetData() => GetSendData();

        public Task<MailSendData> LoadMailSendDataAsync() => GetSendData();

        public void ReleaseObjects()
        {
            GetHtml = null;
            CardContentUpdated = null;
        }
    }

    /// <summary>A snapshot of a mail being written, compared by value.</summary>
    public sealed record MailSendData(string SenderSid, string To, string Cc, string Bcc, string Subject, string Html,
        ImportanceType Importance, string Attachments, int? SignatureId, int CardCount);
}
