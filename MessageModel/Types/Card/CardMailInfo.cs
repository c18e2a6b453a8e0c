namespace LanvaNo.Types.Card
{
    /// <summary>
    /// The mail a card came from: a message of a mail account, or a mail kept in a project.
    /// </summary>
    public class CardMailInfo
    {
        public string AccountSid { get; set; }

        public string MessageId { get; set; }

        public int? ProjectMailId { get; set; }

        /// <summary>
        /// True when the link names a mail: an account's message (account and message id) or a
        /// project mail.
        /// </summary>
        public bool IsValid()
        {
            return (string.IsNullOrEmpty(AccountSid) == false && string.IsNullOrEmpty(MessageId) == false)
                || ProjectMailId.HasValue;
        }
    }
}
