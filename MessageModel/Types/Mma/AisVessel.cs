using Jaldevo.Geo.Types;
using System;

namespace Jaldevo.Types
{
    /// <summary>A vessel as its latest AIS report tells it: who it is, where it is and where it goes.</summary>
    public class AisVessel
    {
        /// <summary>Under one knot a vessel is taken as not under way.</summary>
        private const double SteamingSpeed = 1;

        public long Id { get; set; }
        public string VesselName { get; set; }
        public string CallSign { get; set; }
        public int Mmsi { get; set; }
        public int Imo { get; set; }
        public string Flag { get; set; }
        public string Type { get; set; }

        /// <summary>The AIS ship type code (0–99).</summary>
        public int MarketType { get; set; }

        public double? Dwt { get; set; }
        public int Built { get; set; }

        /// <summary>When the latest report came in.</summary>
        public DateTime? Received { get; set; }

        public GeoPoint Position { get; set; }

        /// <summary>Speed over ground, in knots.</summary>
        public double Speed { get; set; }

        /// <summary>Course over ground, in degrees.</summary>
        public double Course { get; set; }

        /// <summary>The arrival the captain reported.</summary>
        public DateTime? CaptainEta { get; set; }

        public string Destination { get; set; }
        public double Draft { get; set; }
        public string NavigationalStatus { get; set; }

        /// <summary>Whether the report holds a position on the earth.</summary>
        public bool IsValid => Position != null && Math.Abs(Position.Latitude) <= 90 && Math.Abs(Position.Longitude) <= 180;

        /// <summary>A vessel not under way has no course worth showing.</summary>
        public bool IsNonSteaming() => Speed < SteamingSpeed;
    }
}
