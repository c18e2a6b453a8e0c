using System;
using LanvaNo.Types.Card;

namespace LanvaNo.Card.Records
{
    /// <summary>
    /// What every stored card (tonnage, cargo or TC) holds beside its own values: its id, its
    /// text, its marks, and the mail it came from with that mail's sender. The user's card list
    /// and mail analysis keep the same records.
    /// </summary>
    public abstract class CardRecord : ICardItem
    {
        public int Id { get; set; }

        CardType ICardItem.Type => RecordType;

        protected abstract CardType RecordType { get; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        /// <summary>The label the card is filed under; null for none.</summary>
        public int? LabelId { get; set; }

        public string Memo { get; set; }

        public int ThreadCount { get; set; }

        public string MailAccountSid { get; set; }

        public string MailMessageId { get; set; }

        public int? ProjectMailId { get; set; }

        public string SenderName { get; set; }

        public string SenderMail { get; set; }

        public string SenderPhone { get; set; }

        public string SenderMobile { get; set; }

        public CardMailInfo GetCardMailInfo()
        {
            return new CardMailInfo { AccountSid = MailAccountSid, MessageId = MailMessageId, ProjectMailId = ProjectMailId };
        }

        /// <summary>Links the record to the mail it came from; null leaves the link as it is.</summary>
        public void SetCardMailInfo(CardMailInfo mailInfo)
        {
            if (mailInfo == null)
            {
                return;
            }

            MailAccountSid = mailInfo.AccountSid;
            MailMessageId = mailInfo.MessageId;
            ProjectMailId = mailInfo.ProjectMailId;
        }

        /// <summary>The mail's sender, or null when the mail names no sender.</summary>
        public CardContactInfo GetCardContactInfo()
        {
            if (string.IsNullOrEmpty(SenderName) && string.IsNullOrEmpty(SenderMail))
            {
                return null;
            }

            return new CardContactInfo { From = SenderName, Mail = SenderMail, Phone = SenderPhone, Mobile = SenderMobile };
        }
    }
}
