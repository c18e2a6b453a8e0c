using Jaldevo.Geo.Types;

namespace LanvaNo.Types.Area
{
    /// <summary>
    /// A region on the map: a sea area that ships with the program, or one that the user drew. Its
    /// ports are the ones inside its outline; a worldwide region has no outline.
    /// </summary>
    public class AreaRegion
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Polygon Polygon { get; set; }

        public bool IsWorldWide { get; set; }
    }

    /// <summary>A country that ports lie in.</summary>
    public class AreaCountry
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>Where the map frames an area: its outline, its centre and how far it zooms in.</summary>
    public class AreaMapInfo
    {
        public Polygon Polygon { get; set; }

        public GeoPoint Center { get; set; }

        public double MaxZoom { get; set; }

        public bool IsWorldWide { get; set; }
    }

    /// <summary>What the area page starts with: the regions, the countries, and every item to search in.</summary>
    public class AreaInitialData
    {
        public System.Collections.Generic.List<AreaItem> Regions { get; } = new();

        public System.Collections.Generic.List<AreaItem> Countries { get; } = new();

        public System.Collections.Generic.List<AreaItem> SearchItems { get; } = new();
    }
}
