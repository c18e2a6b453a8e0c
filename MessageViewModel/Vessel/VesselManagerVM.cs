using Jaldevo.App.Web;
using LanvaNo.Types;
using System;
using System.Threading;

namespace LanvaNo.ViewModel.Vessel
{
    /// <summary>
    /// The vessel tab's state: the vessel list on this machine (its store), the share this user
    /// made through the server, and the loading that runs (an import, or the retrieving of the
    /// vessels that others shared). The jobs themselves are in VesselOperations.
    /// </summary>
    public class VesselManagerVM : ViewModelBase
    {
        private VesselStore store;
        private LoadingStatus retrievingStatus;

        /// <summary>The vessel list, read from the profile's folder when first used.</summary>
        internal VesselStore Store => store ??= VesselStore.Load();

        internal object StoreLock { get; } = new object();

        /// <summary>The link of the share that this user made, and when it ends.</summary>
        public VesselShareInfo ShareInfo { get; } = new VesselShareInfo();

        /// <summary>What a new share is made with when the page gives nothing.</summary>
        public VesselShareSettings ShareSettings { get; } = new VesselShareSettings();

        /// <summary>The state of the retrieving of the vessels that others shared.</summary>
        public LoadingStatus RetrievingStatus { get => retrievingStatus; internal set => SetProperty(ref retrievingStatus, value); }

        /// <summary>Set by StopLoadingProcess; a running import or retrieving stops at its next row.</summary>
        internal CancellationTokenSource Loading { get; set; } = new CancellationTokenSource();

        /// <summary>Stops the loading that runs now; the next one starts afresh.</summary>
        public void StopLoading()
        {
            Loading.Cancel();
            Loading = new CancellationTokenSource();
        }

        /// <summary>The vessel of the list with the id; none is refused.</summary>
        public System.Threading.Tasks.Task<Jaldevo.Types.Vessel> GetVessel(int vesselId) => Jaldevo.Types.Vessel.GetVessel(this, vesselId);

        /// <summary>Reads the vessel list afresh from the profile's folder.</summary>
        public void Refresh()
        {
            lock (StoreLock)
                store = null;
        }

        internal static bool IsSignedIn => !string.IsNullOrEmpty(WebClient.GetInstance().SessionToken);
    }

    public class VesselShareInfo
    {
        public string Link { get; set; }

        public DateTime? ExpiresAt { get; set; }
    }

    public class VesselShareSettings
    {
        public int ExpirationTimeInDays { get; set; } = 7;
    }
}
