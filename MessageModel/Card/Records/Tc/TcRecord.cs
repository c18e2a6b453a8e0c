using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tc;

namespace LanvaNo.Card.Records.Tc
{
    /// <summary>
    /// A stored time-charter card, of the user's card list or read out of a mail by mail analysis.
    /// </summary>
    public class TcRecord : CardRecord
    {
        protected override CardType RecordType => CardType.Tc;

        public string Account { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public List<AreaItem> DeliveryArea { get; set; } = new List<AreaItem>();

        public List<AreaItem> RedeliveryArea { get; set; } = new List<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public int DurationMin { get; set; }

        public int DurationMax { get; set; }

        /// <summary>
        /// A new card item with the record's values; the area lists are copied, and HasMemo tells
        /// whether the memo has text.
        /// </summary>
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
                Read = Read,
                Starred = Starred,
                HasMemo = string.IsNullOrEmpty(Memo) == false,
                ThreadCount = ThreadCount,
            };
        }

        /// <summary>Takes the card's values as they were edited; id, marks and mail link stay.</summary>
        public void CopyFrom(TcItem item)
        {
            Account = item.Account;
            QuantityMin = item.QuantityMin;
            QuantityMax = item.QuantityMax;
            DeliveryArea = item.DeliveryArea.ToList();
            RedeliveryArea = item.RedeliveryArea.ToList();
            LayDay = item.LayDay;
            CancelDay = item.CancelDay;
            DurationMin = item.DurationMin;
            DurationMax = item.DurationMax;
            Details = item.Details;
        }
    }
}
