namespace LanvaNo.ViewModel.Vessel
{
    /// <summary>
    /// The state of a refresh of the vessel list from the server.
    /// </summary>
    public enum VesselRefreshState
    {
        Processing,
        Completed,
        Failed,
    }

    /// <summary>
    /// How a refresh of the vessel list went: its state, a message to show, and whether the list
    /// changed.
    /// </summary>
    public class VesselRefreshStatus
    {
        public VesselRefreshState Status { get; set; }

        public string Message { get; set; }

        public bool IsChanged { get; set; }
    }
}
