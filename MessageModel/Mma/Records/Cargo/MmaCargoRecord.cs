using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Cargo;

namespace LanvaNo.Mma.Records.Cargo
{
    /// <summary>
    /// A stored cargo card that mail analysis read out of a mail.
    /// </summary>
    public class MmaCargoRecord
    {
        public int Id { get; set; }

        public string CargoName { get; set; }

        public int QuantityMin { get; set; }

        public int QuantityMax { get; set; }

        public List<AreaItem> LoadingPort { get; set; } = new List<AreaItem>();

        public List<AreaItem> DischargingPort { get; set; } = new List<AreaItem>();

        public DateTime? LayDay { get; set; }

        public DateTime? CancelDay { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        public string Memo { get; set; }

        public int ThreadCount { get; set; }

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
    }
}
