namespace LanvaNo.Types.Vessel
{
    /// <summary>
    /// A folder of the vessel list's folder tree. Its fields join as the vessel screens that read
    /// them do.
    /// </summary>
    public class VesselFolder
    {
    }
}
