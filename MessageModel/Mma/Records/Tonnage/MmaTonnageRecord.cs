using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jaldevo.Types;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Mma.Records.Tonnage
{
    /// <summary>
    /// A stored tonnage card that mail analysis read out of a mail.
    /// </summary>
    public class MmaTonnageRecord
    {
        public int Id { get; set; }

        public string VesselName { get; set; }

        public int Dwt { get; set; }

        public int? Built { get; set; }

        public List<AreaItem> OpenArea { get; set; } = new List<AreaItem>();

        public DateTime? OpenDateStart { get; set; }

        public DateTime? OpenDateEnd { get; set; }

        public string Details { get; set; }

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        public string Memo { get; set; }

        public int ThreadCount { get; set; }

        public VesselDataSpeed FullSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData FullBunkerConsumption { get; set; } = new VesselDataConsumptionData();

        public VesselDataSpeed EcoSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData EcoBunkerConsumption { get; set; } = new VesselDataConsumptionData();

        /// <summary>
        /// A new card item with the record's values; the areas are copied, and HasMemo tells
        /// whether the memo has text.
        /// </summary>
        public TonnageItem ToCardItem()
        {
            return new TonnageItem
            {
                Id = Id,
                VesselName = VesselName,
                Dwt = Dwt,
                Built = Built,
                OpenArea = new ObservableCollection<AreaItem>(OpenArea),
                OpenDateStart = OpenDateStart,
                OpenDateEnd = OpenDateEnd,
                Details = Details,
                Sent = Sent,
                Read = Read,
                Starred = Starred,
                HasMemo = string.IsNullOrEmpty(Memo) == false,
                ThreadCount = ThreadCount,
                FullSpeed = FullSpeed,
                FullBunkerConsumption = FullBunkerConsumption,
                EcoSpeed = EcoSpeed,
                EcoBunkerConsumption = EcoBunkerConsumption,
            };
        }
    }
}
