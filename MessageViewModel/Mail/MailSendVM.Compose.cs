using LanvaNo.Types.Card;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The rest of the send window's names for the compose view model (MailSendWindow's openers,
    /// its draft save on close and its card, recommend and meeting buttons), on what the view model does.
    /// </summary>
    public partial class MailSendVM
    {
        private bool? useRecommendMessage = false;
        private bool isMeetingScheduleUsing;
        private CirculationObject circulationObject;

        /// <summary>The view model of the message being written: this one.</summary>
        public MailSendVM MessageVM => this;

        /// <summary>The circulation the mail is written for (its members, cards, ids and folder).</summary>
        public CirculationObject CirculationObject => circulationObject ??= new CirculationObject(this);

        /// <summary>What the mail held when the window opened it, and the draft it was saved as.</summary>
        public MailSendInitData InitData { get; } = new MailSendInitData();

        /// <summary>The background of the cards' block in the editor.</summary>
        public string ActualBgColor => "#FFFFFF";

        /// <summary>This program keeps no mail templates.</summary>
        public bool HasExistsTemplate() => false;

        /// <summary>The window offers no automatic switch to the recommended text.</summary>
        public bool EnableRecommendMessageSwitch => false;

        public event EventHandler UseRecommendMessageChanged;

        /// <summary>The cards' text written as the mail's text (the recommend button).</summary>
        public bool? UseRecommendMessage
        {
            get => useRecommendMessage;
            set
            {
                if (SetProperty(ref useRecommendMessage, value))
                    UseRecommendMessageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Shows the cards again in the editor's card block.</summary>
        public Task LoadRecommendMessage()
        {
            LazyRefreshCard();
            return Task.CompletedTask;
        }

        /// <summary>The meeting fields (start, end, place) shown under the subject.</summary>
        public bool IsMeetingScheduleUsing { get => isMeetingScheduleUsing; set => SetProperty(ref isMeetingScheduleUsing, value); }

        public void LoadAsContact(List<MailAddress> addresses)
        {
            foreach (var address in addresses.Where(a => !MailTo.Any(t => string.Equals(t.Email, a.Email, StringComparison.OrdinalIgnoreCase))))
                MailTo.Add(address);
            IsModified = false;
        }

        /// <summary>A mailto: link: its addresses go to To, and its subject, cc, bcc and body fields where they belong.</summary>
        public void LoadAsMailToLink(string mailToLink)
        {
            var link = (mailToLink ?? "").Trim();
            if (link.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                link = link.Substring("mailto:".Length);
            var parts = link.Split(new[] { '?' }, 2);
            AddAddresses(MailTo, WebUtility.UrlDecode(parts[0]));
            foreach (var field in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                var pair = field.Split(new[] { '=' }, 2);
                var value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
                switch (pair[0].ToLowerInvariant())
                {
                    case "to": AddAddresses(MailTo, value); break;
                    case "cc": AddAddresses(MailCc, value); break;
                    case "bcc": AddAddresses(BccList, value); break;
                    case "subject": Subject = value; break;
                    case "body": HtmlContent = WebUtility.HtmlEncode(value).Replace("\n", "<br>"); break;
                }
            }
            IsModified = false;
        }

        /// <summary>A mail kept as a .neml file: its recipients, subject, text and files.</summary>
        public void LoadFromNeml(NemlData neml)
        {
            AddAddresses(MailTo, neml.To);
            AddAddresses(MailCc, neml.Cc);
            AddAddresses(BccList, neml.Bcc);
            Subject = neml.Subject;
            HtmlContent = neml.Html;
            AddAttachments(neml.Attachments ?? new List<string>());
            IsModified = false;
        }

        /// <summary>A new mail to contacts of the address book, kept under the given circulation folder.</summary>
        public Task NewInitData(int? parentFolderId, List<Contact> contacts)
        {
            CirculationObject.ParentFolderId = parentFolderId;
            CirculationObject.CirculationContacts = contacts;
            return CirculationObject.UpdateMessageFromCirculation(this, SenderAccount?.MailAccount, true, false);
        }

        public Task NewInitData(int? parentFolderId, ContactGroup contactGroup)
        {
            CirculationObject.CirculationContactGroup = contactGroup;
            return NewInitData(parentFolderId, contactGroup?.ContainedContacts);
        }

        /// <summary>A circulation's mail opened again: as a new draft, or to send again.</summary>
        public async Task NewInitData(CirculationMessage message, int? parentFolderId, bool resending)
        {
            CirculationObject.ParentFolderId = parentFolderId;
            await CirculationObject.LoadFromMessage(message, SenderAccount?.MailAccount, resending ? CirculationSubject.SEND : CirculationSubject.DRAFT, true, false, true, resending, null);
            await CirculationObject.UpdateMessageFromCirculation(this, SenderAccount?.MailAccount, true, false);
            IsModified = resending;
        }

        public Task NewInitData(List<ICardItem> cardItems)
        {
            LoadAsCard(cardItems);
            InitData.Drafting = new MailDraft(this) { Card = Card };
            return Task.CompletedTask;
        }

        /// <summary>
        /// The editor's whole text as the mail's body: it already holds the signature and the quoted
        /// original; the signature's footer, which the editor does not show, still goes under it.
        /// </summary>
        public void TakeEditorHtml(string html)
        {
            HtmlContent = html;
            signatureInContent = true;
            ReferenceHtml = null;
        }

        public void AddAttachments(IEnumerable<MailAttachment> attachments) => AddAttachments(attachments.Select(a => a.LocalPath));

        public void RemoveAttachment(MailAttachment attachment) => RemoveAttachment(attachment.LocalPath);

        public void UseCardRequests(List<ICardItem> cardItems)
        {
            foreach (var item in cardItems ?? new List<ICardItem>())
                AddCard(item);
        }

        /// <summary>The attached files as the saved draft holds them.</summary>
        public void UpdateAttachmentInfo(List<string> attachments)
        {
            foreach (var file in Attachments.Except(attachments).ToList())
                Attachments.Remove(file);
            AddAttachments(attachments);
        }

        /// <summary>The mail as a draft, to be saved (MailSendManager.SaveDraft).</summary>
        public Task<MailDraft> GetMailDraft(bool canPatchAttachmentUid)
            => Task.FromResult(new MailDraft(this) { Attachments = Attachments.ToList(), Card = Card, Signature = Signature, Uid = DraftSid });

        /// <summary>A reply to a circulation draft's mail: to its sender, quoting it.</summary>
        public Task CirculationContentReply(CirculationDraftMessageVM draft, MailMessageBody body)
        {
            AddAddresses(MailTo, body.From);
            Subject = Prefixed("RE: ", body.Subject);
            ReferenceHtml = "<blockquote>" + body.Html + "</blockquote>";
            IsModified = false;
            return Task.CompletedTask;
        }

        /// <summary>A forward of a circulation draft's mail, with its text and files.</summary>
        public Task CirculationContentForward(CirculationDraftMessageVM draft, MailMessageBody body)
        {
            Subject = Prefixed("FW: ", body.Subject);
            ReferenceHtml = "<blockquote>" + body.Html + "</blockquote>";
            AddAttachments(body.Attachments);
            IsModified = false;
            return Task.CompletedTask;
        }
    }

    /// <summary>What the send window knew of the mail when it opened it.</summary>
    public class MailSendInitData
    {
        /// <summary>The draft being written (with the card it was opened for), if any.</summary>
        public MailDraft Drafting { get; set; }

        /// <summary>The draft's id in the Drafts folder, once saved.</summary>
        public string DraftUid { get; set; }

        /// <summary>Whether the opened mail brought its own signature.</summary>
        public bool? HasRecvedSignature { get; set; }
    }

    /// <summary>A mail to be saved as a draft, and the draft as saved.</summary>
    public class MailDraft
    {
        public MailDraft(MailSendVM mail) => Mail = mail;

        public MailSendVM Mail { get; }

        public List<string> Attachments { get; set; } = new List<string>();

        public ICardItem Card { get; set; }

        public Signature Signature { get; set; }

        public string Uid { get; set; }
    }

    /// <summary>Saves drafts in the sender account's Drafts folder.</summary>
    public static class MailSendManager
    {
        /// <summary>Saves the draft's mail; the answer carries the draft as saved (its id).</summary>
        public static async Task<(bool isSuccess, MailDraft data)> SaveDraft(MailDraft draft)
        {
            if (!await draft.Mail.SaveDraftMailAsync())
                return (false, null);
            return (true, new MailDraft(draft.Mail) { Attachments = draft.Mail.Attachments.ToList(), Card = draft.Card, Signature = draft.Signature, Uid = draft.Mail.DraftSid });
        }
    }

    /// <summary>A mail kept as a .neml file.</summary>
    public class NemlData
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Html { get; set; }
        public List<string> Attachments { get; set; } = new List<string>();

        /// <summary>Reads a .neml file: these fields as JSON.</summary>
        public static NemlData Load(string path) => Newtonsoft.Json.JsonConvert.DeserializeObject<NemlData>(System.IO.File.ReadAllText(path));
    }

    /// <summary>
    /// A message's body: the text to quote in a reply or forward, and as the message view reads it
    /// (HTML where the message has it, else text; its charset, its invitation and its attachments).
    /// </summary>
    public class MailMessageBody
    {
        public string From { get; set; }
        public string Subject { get; set; }
        public string Html { get; set; }

        public bool IsHtml { get; set; } = true;

        public string Charset { get; set; }

        /// <summary>The invitation the message carries (its text/calendar part), null without one.</summary>
        public string CalendarText { get; set; }

        /// <summary>How the user answered the invitation, null before any answer.</summary>
        public string ReplyStatus { get; set; }

        /// <summary>Kept out of the page's answer: the page asks for an attachment by its index.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();
    }

    /// <summary>A circulation draft's mail as the text to quote.</summary>
    public static class Corresponds
    {
        public static Task<MailMessageBody> ToMailMessageBody(CirculationDraftMessageVM draft, bool withAttachments = false)
            => Task.FromResult(new MailMessageBody
            {
                From = draft.Draft.From,
                Subject = draft.Draft.Subject,
                Html = draft.Draft.Body,
                Attachments = withAttachments ? draft.Draft.Attachments.Select(path => new MailAttachment { Name = System.IO.Path.GetFileName(path), LocalPath = path }).ToList() : new List<MailAttachment>(),
            });
    }

    public static class ContactGroupExtensions
    {
        extension(ContactGroup group)
        {
            /// <summary>The address book's contacts that are members of the group.</summary>
            public List<Contact> ContainedContacts => ContactManager.Instance.Contacts.Where(c => group.ContactIds.Contains(c.Id)).ToList();
        }
    }
}
