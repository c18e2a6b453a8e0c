using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Card.Cargo
{
    /// <summary>
    /// A cargo card: a cargo and its quantity to carry between ports within a laycan.
    /// </summary>
    public class CargoItem : ICardItem
    {
        CardType ICardItem.Type => CardType.Cargo;

        int ICardItem.Id => Id ?? 0;

        /// <summary>Null for a card not yet stored.</summary>
        public int? Id { get; set; }

        public string CargoName { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public ObservableCollection<AreaItem> LoadingPort { get; set; } = new ObservableCollection<AreaItem>();

        public ObservableCollection<AreaItem> DischargingPort { get; set; } = new ObservableCollection<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        public bool HasMemo { get; set; }

        /// <summary>How many cards make up the card's thread.</summary>
        public int ThreadCount { get; set; }

        public string TractAmt { get; set; }

        public string SaleAmt { get; set; }

        public string TaxAmt { get; set; }
    }
}
