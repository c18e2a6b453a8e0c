using LanvaNo.Types;
using LanvaNo.ViewModel.Card;

public partial class MmaCardController
{
    /// <summary>Whether the cards that the MMA tab shows are loading, loaded or failed (the card manager's).</summary>
    internal LoadingStatus LoadingStatus => MessagesExtension.GetService<CardPageVM>().CardManagerVM.CardManager.LoadingStatus;
}

public partial class MmaCardController
{
    /// <summary>The AIS vessels that the server reports whose name holds the text (all, without one).</summary>
    internal async System.Threading.Tasks.Task<System.Collections.Generic.List<Jaldevo.Types.AisVessel>> SearchTonnageVessels(string vesselName)
        => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(
            await Jaldevo.App.Web.WebClient.GetInstance().PostAsync<System.Collections.Generic.List<Jaldevo.Types.AisVessel>>("api/mma/ais/search", new { Filter = (object)null }),
            v => string.IsNullOrEmpty(vesselName) || (v.VesselName ?? string.Empty).IndexOf(vesselName, System.StringComparison.OrdinalIgnoreCase) >= 0));
}
