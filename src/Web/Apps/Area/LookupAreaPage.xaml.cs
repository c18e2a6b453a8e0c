/*
 * Data objects passed between the area lookup page and its handlers: results sent to the page,
 * requests read from it, conversions from AreaItem and Port, and an extension that wraps any value
 * as a successful ApiResult.
 */
using Jaldevo.Geo;
using Jaldevo.Geo.Types;
using LanvaNo.Types.Area;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Web.Apps.Area;

internal class AreaItemObj
{
    public string Type { get; set; }
    public int? Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Type travels as the AreaType name, and ToAreaItem parses it back with Enum.Parse, which is
    /// case-sensitive, throws ArgumentException for unknown names and throws ArgumentNullException
    /// for a null Type.
    /// </summary>
    public static AreaItemObj From(AreaItem item) => new AreaItemObj { Type = item.Type.ToString(), Id = item.Id, Name = item.Name, };

    public AreaItem ToAreaItem() => new AreaItem { Type = (AreaType)Enum.Parse(typeof (AreaType), Type), Id = Id, Name = Name, };
}

internal class InitialDataResultObj
{
    /// <summary>
    /// The lists start empty rather than null, so handlers can add to them directly and the page
    /// gets empty lists when nothing is found.
    /// </summary>
    public List<AreaItemObj> Regions { get; set; } = new();
    public List<AreaItemObj> Countries { get; set; } = new();
    public List<AreaItemObj> SearchItems { get; set; } = new();
};

internal class SubPortsResultObj
{
    public List<AreaItemObj> Items { get; set; } = new();
};

internal class AreaMapInfoResultObj
{
    public Polygon Polygon { get; set; }
    public GeoPoint Center { get; set; }
    public double MaxZoom { get; set; }
    public bool IsWorldWide { get; set; }
};

internal class PortsResultObj
{
    public List<PortObj> Ports { get; set; } = new();
};

internal class PortObj
{
    public int Id { get; set; }
    public string Name { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public int Priority { get; set; }

    public static PortObj From(Port port) => new()
    {
        Id = port.Id,
        Name = port.Name,
        Latitude = port.Latitude,
        Longitude = port.Longitude,
        Priority = port.Priority,
    };
};

internal class UserRegionRequestObj
{
    public int? Id { get; set; }
};

internal class UserRegionSaveRequestObj
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public Polygon Polygon { get; set; }
};

/// <summary>The user's regions as the page sends them all, beside the command.</summary>
internal class UserRegionsRequestObj
{
    public List<UserRegionSaveRequestObj> Items { get; set; } = new();
};

/// <summary>
/// Because ToApiResult extends object, it can be called on any value, including a null reference,
/// which is passed to ApiResult.Success as it is.
/// </summary>
internal static class AreaResultExtensions
{
    /// <summary>The page object as a handler's successful answer.</summary>
    public static Jaldevo.App.Web.ApiResult ToApiResult(this object result) => Jaldevo.App.Web.ApiResult.Success(result);
}
