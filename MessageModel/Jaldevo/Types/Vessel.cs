namespace Jaldevo.Types
{
    /// <summary>
    /// A vessel of the user's vessel list.
    /// </summary>
    public class Vessel
    {
        public int Id { get; set; }

        public string VesselName { get; set; }

        public double Dwt { get; set; }

        /// <summary>The year built; 0 when not known.</summary>
        public int Built { get; set; }

        public string Imo { get; set; }

        public int? TypeId { get; set; }

        /// <summary>The folder of the vessel list that holds it; null at the root.</summary>
        public int? FolderId { get; set; }

        /// <summary>The user who shared it through the server; null for the user's own vessels.</summary>
        public string SharedBy { get; set; }

        /// <summary>The speeds and bunker consumptions at full and eco speed, which a tonnage card of the vessel carries over.</summary>
        public VesselDataSpeed FullSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData FullBunkerConsumption { get; set; } = new VesselDataConsumptionData();

        public VesselDataSpeed EcoSpeed { get; set; } = new VesselDataSpeed();

        public VesselDataConsumptionData EcoBunkerConsumption { get; set; } = new VesselDataConsumptionData();
    }
}
