using LanvaNo.Types.Circulation;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System.Linq;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The send window's names for a circulation draft (opened again, replied to, forwarded).</summary>
    public partial class CirculationDraftMessageVM
    {
        /// <summary>The account the draft is written from; the window's opener sets it from the online accounts.</summary>
        public MailAccountVM MailAccountVM { get; set; }

        public CirculationDraftMessageVM MessageVM => this;

        public CirculationDraftMessageVM SenderMessageVM => this;

        /// <summary>The user's own drafts: written from one of the accounts.</summary>
        public bool IsSender => MailAccountVM != null;

        public string OwnerUserId => MailStore.Active.Accounts.FirstOrDefault(a => a.EmailAddress == Draft.From)?.Sid;

        public CirculationMessage CirculationMessage => new CirculationMessage
        {
            From = Draft.From,
            To = Draft.To.ToList(),
            Subject = Draft.Subject,
            Body = Draft.Body,
            Attachments = Draft.Attachments.ToList(),
            DraftUid = Draft.DraftUid,
            CirculationSubject = CirculationSubject.DRAFT.ToString(),
        };
    }

    public partial class CirculationMessageVM
    {
        public string OwnerUserId => MailStore.Active.Accounts.FirstOrDefault(a => a.EmailAddress == From)?.Sid;
    }
}
