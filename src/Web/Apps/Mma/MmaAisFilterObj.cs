/*
 * Converts an AisFilter into a flat object of nullable values and back again. From copies each
 * field out, turning the vessel type into its enum name and the destinations into AreaItemObj
 * entries. ToAisFilter rebuilds a filter from those values through CardConversions.
 */
using LanvaNo.Types.Mma;
using System;
using System.Collections.Generic;
using LanvaNo.Web.Apps.Area;
using Jaldevo.Types;
using System.Linq;
using LanvaNo.Types.Area;
using LanvaNo.Converters;

namespace LanvaNo.Web.Apps.Mma;

class MmaAisFilterObj
{
    public int? Id { get; set; }

    public string? Name { get; set; }

    public string? VesselType { get; set; }

    public List<AreaItemObj> Destination { get; set; } = new List<AreaItemObj>();

    public DateTime? MaxEta { get; set; }

    public int? DwtMin { get; set; }

    public int? DwtMax { get; set; }

    public int? BuiltRange { get; set; }

    public int? LatestReportWithin { get; set; }

    public static MmaAisFilterObj From(AisFilter filter)
    {
        var mmaAisFilterObj = new MmaAisFilterObj
        {
            Id = filter.Id,
            Name = filter.Name,
            VesselType = filter.VesselType?.ToString(),
            Destination = filter.DestinationList.Select(AreaItemObj.From).ToList(),
            MaxEta = CardConversions.ToDateTime(filter.MaxEta),
            DwtMin = filter.DwtItem?.Minimum,
            DwtMax = filter.DwtItem?.Maximum,
            BuiltRange = filter.BuiltRange,
            LatestReportWithin = filter.LatestReportWithin
        };


        return mmaAisFilterObj;
    }

    /// <summary>
    /// The vessel type is read back by parsing its name, so a string set by From maps back to the
    /// same enum value.
    /// </summary>
    public AisFilter ToAisFilter()
    {
        var aisFilter = new AisFilter
        {
            Id = Id,
            Name = Name,
            VesselType = ParseVesselType(),
            DestinationList = CardConversions.ToObservableAreas(Destination),
            MaxEta = MaxEta,
            DwtItem = CardConversions.CreateDwtItem(DwtMin, DwtMax),
            BuiltRange = BuiltRange,
            LatestReportWithin = LatestReportWithin
        };
        return aisFilter;
    }

    private AisVesselType? ParseVesselType()
    {
        if (VesselType == null) return null;
        // Enum.Parse matches names case-sensitively and throws ArgumentException for a name that
        // is not an AisVesselType member.
        return (AisVesselType?)Enum.Parse(typeof(AisVesselType), VesselType);
    }
}
