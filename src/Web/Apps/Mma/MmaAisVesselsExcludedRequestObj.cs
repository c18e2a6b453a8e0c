/*
 * Request to set the excluded state of several vessels, by id, within an optional filter.
 */
using System.Collections.Generic;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisVesselsExcludedRequestObj
{
    public int? FilterId { get; set; }
    public List<long>? VesselIds { get; set; }
    public bool Excluded { get; set; }
}
