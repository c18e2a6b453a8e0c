using LanvaNo.ViewModel.Vessel;

/// <summary>Controls the long work of the view models from their pages.</summary>
public static partial class MessageHandler
{
    /// <summary>Stops the vessel list's running import or retrieving.</summary>
    public static void StopLoadingProcess(VesselManagerVM vm) => vm.StopLoading();
}
