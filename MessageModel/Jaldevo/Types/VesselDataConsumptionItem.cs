namespace Jaldevo.Types
{
    /// <summary>
    /// What a vessel burns of one bunker per day: at sea ballast and laden, at sea in general, idle
    /// and working in port.
    /// </summary>
    public class VesselDataConsumptionItem
    {
        public string BunkerName { get; set; }

        public double Ballast { get; set; }

        public double Laden { get; set; }

        public double Sea { get; set; }

        public double Idle { get; set; }

        public double Work { get; set; }
    }
}
