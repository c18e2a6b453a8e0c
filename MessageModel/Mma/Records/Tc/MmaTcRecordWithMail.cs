using LanvaNo.Types.Card;

namespace LanvaNo.Mma.Records.Tc
{
    /// <summary>
    /// A time-charter card of mail analysis read together with its mail: where the mail is kept
    /// and who sent it.
    /// </summary>
    public class MmaTcRecordWithMail : MmaTcRecord
    {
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
