using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Card.Tc
{
    /// <summary>
    /// A time-charter card: a charterer's demand for a vessel size, delivered and redelivered in
    /// given areas, for a duration in days.
    /// </summary>
    public class TcItem : ICardItem
    {
        CardType ICardItem.Type => CardType.Tc;

        int ICardItem.Id => Id ?? 0;

        /// <summary>Null for a card not yet stored.</summary>
        public int? Id { get; set; }

        public string Account { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public ObservableCollection<AreaItem> DeliveryArea { get; set; } = new ObservableCollection<AreaItem>();

        public ObservableCollection<AreaItem> RedeliveryArea { get; set; } = new ObservableCollection<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public int DurationMin { get; set; }

        public int DurationMax { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        public bool HasMemo { get; set; }

        /// <summary>How many cards make up the card's thread.</summary>
        public int ThreadCount { get; set; }

        public string TractFee { get; set; }

        public string AssortFee { get; set; }

        public string TotalLine { get; set; }
    }
}
