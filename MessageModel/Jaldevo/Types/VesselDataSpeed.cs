namespace Jaldevo.Types
{
    /// <summary>
    /// One speed profile of a vessel (full or eco), in knots ballast and laden.
    /// </summary>
    public class VesselDataSpeed
    {
        public string Name { get; set; }

        public double Ballast { get; set; }

        public double Laden { get; set; }
    }
}
