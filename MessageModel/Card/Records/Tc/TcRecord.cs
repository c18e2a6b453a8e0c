using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tc;

namespace LanvaNo.Card.Records.Tc
{
    /// <summary>
    /// A stored time-charter card of the user's card list, with the mail it came from.
    /// </summary>
    public class TcRecord
    {
        public int Id { get; set; }

        public string Account { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public List<AreaItem> DeliveryArea { get; set; } = new List<AreaItem>();

        public List<AreaItem> RedeliveryArea { get; set; } = new List<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public int DurationMin { get; set; }

        public int DurationMax { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Starred { get; set; }

        public string MailAccountSid { get; set; }

        public string MailMessageId { get; set; }

        public int? ProjectMailId { get; set; }

        /// <summary>A new card item with the record's values; the area lists are copied.</summary>
        public TcItem ToCardItem()
        {
            return new TcItem
            {
                Id = Id,
                Account = Account,
                QuantityMin = QuantityMin,
                QuantityMax = QuantityMax,
                DeliveryArea = new ObservableCollection<AreaItem>(DeliveryArea),
                RedeliveryArea = new ObservableCollection<AreaItem>(RedeliveryArea),
                LayDay = LayDay,
                CancelDay = CancelDay,
                DurationMin = DurationMin,
                DurationMax = DurationMax,
                Details = Details,
                Sent = Sent,
                Starred = Starred,
            };
        }

        public CardMailInfo GetCardMailInfo()
        {
            return new CardMailInfo { AccountSid = MailAccountSid, MessageId = MailMessageId, ProjectMailId = ProjectMailId };
        }
    }
}
