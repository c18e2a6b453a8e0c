namespace LanvaNo.Types.Area
{
    /// <summary>
    /// A port and its position; Priority ranks ports that share a place on the map.
    /// </summary>
    public class Port
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public int Priority { get; set; }

        /// <summary>The country (an area of type Country) that the port lies in.</summary>
        public int CountryId { get; set; }
    }
}
