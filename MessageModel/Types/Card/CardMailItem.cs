using System;

namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A mail that was sent with cards in it: where it is kept, its subject, its recipients and
    /// when it went out.
    /// </summary>
    public class CardMailItem
    {
        public string AccountSid { get; set; }

        public string MessageId { get; set; }

        public string Subject { get; set; }

        public string To { get; set; }

        public DateTime SendDate { get; set; }
    }
}
