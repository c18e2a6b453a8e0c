using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jaldevo.Types;
using LanvaNo.Types.Area;

namespace LanvaNo.Types.Card.Tonnage
{
    /// <summary>
    /// A tonnage card: a vessel offered open at a place and time, with its speeds and consumption.
    /// </summary>
    public class TonnageItem : ICardItem
    {
        CardType ICardItem.Type => CardType.Tonnage;

        int ICardItem.Id => Id ?? 0;

        /// <summary>Null for a card not yet stored.</summary>
        public int? Id { get; set; }

        public string VesselName { get; set; }

        public int Dwt { get; set; }

        public int? Built { get; set; }

        public ObservableCollection<AreaItem> OpenArea { get; set; } = new ObservableCollection<AreaItem>();

        public DateTime? OpenDateStart { get; set; }

        public DateTime? OpenDateEnd { get; set; }

        public string Details { get; set; }

        /// <summary>The vessel of the user's vessel list that the card is about, if any.</summary>
        public int? VesselId { get; set; }

        /// <summary>The vessel's IMO number.</summary>
        public string ImoNumber { get; set; }

        /// <summary>The vessel's name as the vessel wizard takes it.</summary>
        public string VesselNameKrEn => VesselName;

        /// <summary>The card's vessel id as text, empty when the card names no vessel of the list.</summary>
        public string ShipId => VesselId?.ToString() ?? string.Empty;

        public DateTime? Sent { get; set; }

        public bool Read { get; set; }

        public bool Starred { get; set; }

        public bool HasMemo { get; set; }

        /// <summary>How many cards make up the card's thread.</summary>
        public int ThreadCount { get; set; }

        public string AFornt { get; set; }

        public VesselDataSpeed FullSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData FullBunkerConsumption { get; set; } = new VesselDataConsumptionData();

        public VesselDataSpeed EcoSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData EcoBunkerConsumption { get; set; } = new VesselDataConsumptionData();

        /// <summary>A copy of the card; its speeds and consumptions are shared until replaced.</summary>
        public object Clone() => MemberwiseClone();

        /// <summary>
        /// True when neither profile has a speed and no bunker consumption is listed.
        /// </summary>
        public bool IsSpeedAndConsumptionEmpty()
        {
            var speeds = new[] { FullSpeed, EcoSpeed };
            var consumptions = new[] { FullBunkerConsumption, EcoBunkerConsumption }
                .SelectMany(x => new[] { x.NormalMain, x.EcaMain, x.NormalSub, x.EcaSub });
            return speeds.All(x => x.Ballast == 0 && x.Laden == 0)
                && consumptions.All(x => x.Items.Count == 0);
        }
    }
}
