/*
 * Request to save an AIS filter under the given name.
 */
namespace LanvaNo.Web.Apps.Mma;

internal class MmaSaveAisFilterRequestObj
{
    public string? Name { get; set; }
    public MmaAisFilterObj? Filter { get; set; }
}
