/*
 * Request to set or clear the marked flag of one vessel, with an optional filter id.
 */
namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisVesselMarkedRequestObj
{
    public int? FilterId { get; set; }
    public long? VesselId { get; set; }
    public bool Marked { get; set; }
}
