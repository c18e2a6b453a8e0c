using System.Collections.Generic;

namespace LanvaNo.Types.Vessel
{
    public enum VesselFilterType
    {
        Name,
        Imo,
    }

    public enum VesselOrderField
    {
        Name,
        Imo,
        Dwt,
        Built,
    }

    public enum OrderDirection
    {
        Ascending,
        Descending,
    }

    /// <summary>A text filter of the vessel search: the vessels whose field contains the value.</summary>
    public class VesselFilter
    {
        public VesselFilterType FilterType { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// What the vessel page searches for: a folder, text filters, a type, a DWT range and a year
    /// built, the order, and the page of results. A null criterion does not filter.
    /// </summary>
    public class VesselSearchData
    {
        public int? FolderId { get; set; }

        public List<VesselFilter> Filters { get; } = new List<VesselFilter>();

        public int? TypeId { get; set; }

        public double? MinDwt { get; set; }

        public double? MaxDwt { get; set; }

        public int? BuiltYear { get; set; }

        public VesselOrderField OrderField { get; set; }

        public OrderDirection OrderDirection { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
