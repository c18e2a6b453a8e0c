namespace LanvaNo.Types.Vessel
{
    /// <summary>
    /// A row of the vessel list. Its fields join as the vessel screens that read them do.
    /// </summary>
    public class VesselItem
    {
    }
}
