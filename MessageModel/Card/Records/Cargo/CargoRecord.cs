using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Cargo;

namespace LanvaNo.Card.Records.Cargo
{
    /// <summary>
    /// A stored cargo card, of the user's card list or read out of a mail by mail analysis.
    /// </summary>
    public class CargoRecord : CardRecord
    {
        protected override CardType RecordType => CardType.Cargo;

        public string CargoName { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public List<AreaItem> LoadingPort { get; set; } = new List<AreaItem>();

        public List<AreaItem> DischargingPort { get; set; } = new List<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        /// <summary>
        /// A new card item with the record's values; the port lists are copied, and HasMemo tells
        /// whether the memo has text.
        /// </summary>
        public CargoItem ToCardItem()
        {
            return new CargoItem
            {
                Id = Id,
                CargoName = CargoName,
                QuantityMin = QuantityMin,
                QuantityMax = QuantityMax,
                LoadingPort = new ObservableCollection<AreaItem>(LoadingPort),
                DischargingPort = new ObservableCollection<AreaItem>(DischargingPort),
                LayDay = LayDay,
                CancelDay = CancelDay,
                Details = Details,
                Sent = Sent,
                Read = Read,
                Starred = Starred,
                HasMemo = string.IsNullOrEmpty(Memo) == false,
                ThreadCount = ThreadCount,
            };
        }

        /// <summary>Takes the card's values as they were edited; id, marks and mail link stay.</summary>
        public void CopyFrom(CargoItem item)
        {
            CargoName = item.CargoName;
            QuantityMin = item.QuantityMin;
            QuantityMax = item.QuantityMax;
            LoadingPort = item.LoadingPort.ToList();
            DischargingPort = item.DischargingPort.ToList();
            LayDay = item.LayDay;
            CancelDay = item.CancelDay;
            Details = item.Details;
        }
    }
}
