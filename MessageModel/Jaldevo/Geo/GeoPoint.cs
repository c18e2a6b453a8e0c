namespace Jaldevo.Geo.Types
{
    /// <summary>
    /// A position on the earth in degrees.
    /// </summary>
    public class GeoPoint
    {
        public GeoPoint()
        {
        }

        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
