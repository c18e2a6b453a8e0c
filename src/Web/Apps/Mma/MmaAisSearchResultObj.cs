/*
 * Holds AIS search results: the total match count, a limit-exceeded flag and the vessel rows, with
 * Items starting as an empty list.
 */
using System.Collections.Generic;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisSearchResultObj
{
    public int TotalCount { get; set; }
    public bool LimitExceeded { get; set; }
    public List<MmaAisVesselObj> Items { get; set; } = new();
}
