/*
 * Holds one tonnage card's stored values and moves them to and from the TonnageItem that the card
 * view edits. ToCardItem builds an item from the record, and CopyFrom writes the edited item's
 * values back. Area lists go into a new collection in each direction. The speed and consumption
 * objects are handed over by reference, so the record and the item share them.
 */
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jaldevo.Types;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Card.Records.Tonnage
{
    /// <summary>
    /// A stored tonnage card, of the user's card list or read out of a mail by mail analysis.
    /// </summary>
    public class TonnageRecord : CardRecord
    {
        protected override CardType RecordType => CardType.Tonnage;

        public string VesselName { get; set; }

        public int Dwt { get; set; }

        public int? Built { get; set; }

        /// <summary>
        /// Starts empty rather than null, so ToCardItem can always build its ObservableCollection
        /// from it; CopyFrom replaces it with a new list.
        /// </summary>
        public List<AreaItem> OpenArea { get; set; } = new List<AreaItem>();

        public DateTime? OpenDateStart { get; set; }

        public DateTime? OpenDateEnd { get; set; }

        public int? VesselId { get; set; }

        public string ImoNumber { get; set; }

        /// <summary>
        /// Starts as an empty profile. ToCardItem and CopyFrom pass this same object across, so a
        /// change to its fields on either side shows on both.
        /// </summary>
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
            // Id, Sent, Read, Starred and ThreadCount flow only this way, since CopyFrom leaves
            // them on the record. A null or empty Memo gives HasMemo false.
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
                VesselId = VesselId,
                ImoNumber = ImoNumber,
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

        /// <summary>Takes the card's values as they were edited; id, marks and mail link stay.</summary>
        public void CopyFrom(TonnageItem item)
        {
            VesselName = item.VesselName;
            Dwt = item.Dwt;
            Built = item.Built;
            // ToList makes a new list, so later changes to the item's collection don't reach the
            // record; the AreaItem objects themselves stay shared.
            OpenArea = item.OpenArea.ToList();
            OpenDateStart = item.OpenDateStart;
            OpenDateEnd = item.OpenDateEnd;
            Details = item.Details;
            VesselId = item.VesselId;
            ImoNumber = item.ImoNumber;
            FullSpeed = item.FullSpeed;
            FullBunkerConsumption = item.FullBunkerConsumption;
            EcoSpeed = item.EcoSpeed;
            EcoBunkerConsumption = item.EcoBunkerConsumption;
        }
    }
}
