/*
 * Carries an AIS search request: a saved filter id, an inline filter, or neither.
 */
namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisSearchRequestObj
{
    public int? FilterId { get; set; }
    public MmaAisFilterObj? Filter { get; set; }
}
