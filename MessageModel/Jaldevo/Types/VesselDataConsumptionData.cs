namespace Jaldevo.Types
{
    /// <summary>
    /// The consumption that goes with one speed profile: main and sub engines, each in normal
    /// waters and in emission control areas (ECA).
    /// </summary>
    public class VesselDataConsumptionData
    {
        public VesselDataConsumption NormalMain { get; set; } = new VesselDataConsumption();

        public VesselDataConsumption EcaMain { get; set; } = new VesselDataConsumption();

        public VesselDataConsumption NormalSub { get; set; } = new VesselDataConsumption();

        public VesselDataConsumption EcaSub { get; set; } = new VesselDataConsumption();
    }
}
