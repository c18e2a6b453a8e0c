using System.Collections.Generic;

namespace Jaldevo.Geo.Types
{
    /// <summary>
    /// A closed outline on the map, given by its corner points in order.
    /// </summary>
    public class Polygon
    {
        public List<GeoPoint> Points { get; set; } = new List<GeoPoint>();
    }
}
