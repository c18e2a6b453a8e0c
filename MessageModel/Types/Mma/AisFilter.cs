using System;
using System.Collections.ObjectModel;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;

namespace LanvaNo.Types.Mma
{
    /// <summary>
    /// A saved search over AIS vessels: kind, destination, latest ETA, size, age and how recent
    /// the last report is. A null condition does not restrict.
    /// </summary>
    public class AisFilter
    {
        /// <summary>Null for a filter not yet stored.</summary>
        public int? Id { get; set; }

        public string Name { get; set; }

        public AisVesselType? VesselType { get; set; }

        public ObservableCollection<AreaItem> DestinationList { get; set; } = new ObservableCollection<AreaItem>();

        public DateTime? MaxEta { get; set; }

        public DwtItem DwtItem { get; set; }

        /// <summary>Only vessels built within this many years.</summary>
        public int? BuiltRange { get; set; }

        /// <summary>Only vessels whose last report is at most this old.</summary>
        public int? LatestReportWithin { get; set; }
    }
}
