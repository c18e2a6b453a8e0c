namespace LanvaNo.Windows.Vessel
{
    /// <summary>The one print window, for one vessel.</summary>
    public partial class VesselPrintWindow
    {
        private static VesselPrintWindow window;
        private readonly int vesselId;
        private readonly VesselApiController vesselHandler = new VesselApiController();

        private VesselPrintWindow(int vesselId)
        {
            this.vesselId = vesselId;
        }

        /// <summary>The print window while it is open, else null.</summary>
        internal static VesselPrintWindow Current => window?.IsLoaded == true ? window : null;
    }
}
