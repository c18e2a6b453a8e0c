/*
 * Request to store a memo text for one vessel, identified by its id.
 */
namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisVesselMemoRequestObj
{
    public long? VesselId { get; set; }
    public string? Memo { get; set; }
}
