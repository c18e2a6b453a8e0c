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
    }
}
