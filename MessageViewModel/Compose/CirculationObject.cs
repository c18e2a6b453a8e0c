using LanvaNo.Types.Card;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>
    /// What the send window writes a circulation's mail from: its members (contacts or a group),
    /// its cards and its message; UpdateMessageFromCirculation puts them into the mail.
    /// </summary>
    public class CirculationObject
    {
        private readonly MailSendVM owner;

        public CirculationObject(MailSendVM owner) => this.owner = owner;

        public CirculationMessage CirculationMessage { get; set; } = new CirculationMessage();
        public List<Contact> CirculationContacts { get; set; }
        public ContactGroup CirculationContactGroup { get; set; }
        public List<ICardItem> CirculationCards { get; set; }
        public List<string> CirculationDocuments { get; set; }
        public DateTime? ReplyExpireDate { get; set; }
        public MessageFlag MessageFlag { get; set; }
        public CirculationSubject Subject { get; set; }
        public bool IsDraft { get; set; }
        public int? ParentFolderId { get; set; }
        public CirculationMeetingVM CirculationMeetingVM { get; } = new CirculationMeetingVM();

        /// <summary>Puts the message, the members' addresses and the cards into the mail being written.</summary>
        public Task UpdateMessageFromCirculation(MailSendVM mail, MailAccount account, bool isUpdateAttachments, bool isUpdateExchangeNote)
        {
            var message = CirculationMessage;
            if (message.Subject != null)
                mail.Subject = message.Subject;
            if (message.Body != null)
                mail.HtmlContent = message.Body;
            MailSendVM.AddAddresses(mail.MailTo, string.Join(";", message.To));
            foreach (var contact in (CirculationContacts ?? new List<Contact>()).Where(c => !string.IsNullOrEmpty(c.Pid)))
                MailSendVM.AddAddresses(mail.MailTo, contact.Pid);
            foreach (var card in (CirculationCards ?? new List<ICardItem>()).Where(c => !mail.Cards.Contains(c)))
                mail.AddCard(card);
            if (isUpdateAttachments)
                mail.AddAttachments(message.Attachments.Concat(CirculationDocuments ?? new List<string>()));
            return Task.CompletedTask;
        }

        /// <summary>Takes a circulation's message as the one written; a resend keeps it as sent.</summary>
        public Task LoadFromMessage(CirculationMessage message, MailAccount account, CirculationSubject subject, bool deepCopyFiles, bool isDraftRejectRemarkNeeded, bool clearCirculationBoxids, bool isResend, CirculationMeeting meeting)
        {
            CirculationMessage = message ?? new CirculationMessage();
            CirculationMessage.CirculationSubject = subject.ToString();
            owner.DraftSid = CirculationMessage.DraftUid;
            Subject = subject;
            CirculationMeetingVM.Load(meeting);
            return Task.CompletedTask;
        }

        public Task LoadFromMessageFile(string path, MailAccount account, bool deepCopyFiles, bool isDraftRejectRemarkNeeded, bool isResend, CirculationMeeting meeting, CirculationSubject subject)
            => LoadFromMessage(CirculationMessage.FromFile(path), account, subject, deepCopyFiles, isDraftRejectRemarkNeeded, false, isResend, meeting);

        /// <summary>A mail saved in the Drafts folder, opened again.</summary>
        public Task LoadFromMessageVM(MailMessageVM messageVM) => owner.LoadDraftAsync(messageVM);
    }

    /// <summary>The meeting fields of a circulation's mail.</summary>
    public class CirculationMeetingVM : ViewModelBase
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public string Location { get; set; }

        public CirculationMeeting AsCirculationMeeting() => new CirculationMeeting { Start = Start, End = End, Location = Location };

        public void Load(CirculationMeeting meeting)
        {
            Start = meeting?.Start ?? Start;
            End = meeting?.End ?? End;
            Location = meeting?.Location ?? Location;
        }
    }

    public static class CirculationObjectService
    {
        /// <summary>Starts a new circulation message from the account, kept as a file under the temporary folder.</summary>
        public static Task PrepareCirculationObject(MailAccount account, CirculationObject circulation, bool isDraft, bool enableExchange)
        {
            var id = Guid.NewGuid();
            circulation.IsDraft = isDraft;
            circulation.CirculationMessage = new CirculationMessage
            {
                CirculationMessageId = id,
                From = account?.EmailAddress,
                CirculationSubject = (isDraft ? CirculationSubject.DRAFT : CirculationSubject.SEND).ToString(),
                MessageFilePath = Path.Combine(Path.GetTempPath(), "lanvano-circulation", id.ToString("N") + ".json"),
            };
            return Task.CompletedTask;
        }
    }

    public static class CirculationSettingManager
    {
        /// <summary>Replies to a circulation are awaited for a week by default.</summary>
        public static DateTime GetDefaultReplyExpireDate() => DateTime.Today.AddDays(7);
    }
}
