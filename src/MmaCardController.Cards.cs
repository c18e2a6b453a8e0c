/*
 * Handles the card-related API calls. Most handlers parse the first request parameter into a typed
 * object, pass it to mmaMainCore and wrap what comes back in an ApiResult. The async handlers call
 * mmaMainCore through null-conditional operators, so a missing core gives a newly constructed
 * empty object or list instead of an exception. GetInitialData combines mail accounts, DWT
 * presets, status, analysis and local-data flags into one startup object.
 */
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Web;
using LanvaNo.Web.Apps.Card;
using LanvaNo.Web.Apps.Mma;
using System.Linq;
using System.Threading.Tasks;

public partial class MmaCardController
{
    private ApiResult GetCardAreaMarkers(ApiParams apiParams)
    {
        var card = apiParams.ParseFirstParameter<CardAreaMarkersRequestObj>();
        // The markers are resolved against the area manager view model taken from the
        // ViewModelLocator singleton, not against mmaMainCore.
        var result = CardAreaMarkerObj.ConvertMarkers(card, ViewModelLocator.Instance.AreaManagerVM);
        return new ApiResult(result);
    }

    internal void Refresh() => mmaMainCore.Refresh();
    /// <summary>
    /// Keeps list order and maps each card to an (Id, CanAddNewCard) pair.
    /// </summary>
    private System.Collections.Generic.List<(int Id, bool CanAddNewCard)> ToCardFlags(System.Collections.Generic.List<MmaCardRefObj> cards) => cards.Select(t => (t.Id, t.CanAddNewCard)).ToList();

    private async Task<ApiResult> GetTonnageCard(ApiParams apiParams)
    {
        var request = apiParams.ParseFirstParameter<MmaDataRequestObj>();
        // If the request is null, CardId becomes null and ReleaseCard == true evaluates to false,
        // so no release is asked for. If mmaMainCore is null, ?. yields a null task and ??
        // replaces it with a completed task holding an empty card, so the await always has a task.
        var result = await (mmaMainCore?.GetTonnageCard(request?.CardId, request?.ReleaseCard == true) ?? Task.FromResult(new MmaTonnageCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> SaveTonnageCard(ApiParams apiParams)
    {
        var tonnageCard = apiParams.ParseFirstParameter<MmaTonnageCardObj>();
        // Uses the same fallback as the getters: with no core, the caller gets back an empty card,
        // not the card it sent.
        var result = await (mmaMainCore?.SaveTonnageCard(tonnageCard) ?? Task.FromResult(new MmaTonnageCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> GetCargoCard(ApiParams apiParams)
    {
        var request = apiParams.ParseFirstParameter<MmaDataRequestObj>();
        var result = await (mmaMainCore?.GetCargoCard(request?.CardId, request?.ReleaseCard == true) ?? Task.FromResult(new MmaCargoCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> SaveCargoCard(ApiParams apiParams)
    {
        var cargoCard = apiParams.ParseFirstParameter<MmaCargoCardObj>();
        var result = await (mmaMainCore?.SaveCargoCard(cargoCard) ?? Task.FromResult(new MmaCargoCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> GetTcCard(ApiParams apiParams)
    {
        var request = apiParams.ParseFirstParameter<MmaDataRequestObj>();
        var result = await (mmaMainCore?.GetTcCard(request?.CardId, request?.ReleaseCard == true) ?? Task.FromResult(new MmaTcCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> SaveTcCard(ApiParams apiParams)
    {
        var tcCard = apiParams.ParseFirstParameter<MmaTcCardObj>();
        var result = await (mmaMainCore?.SaveTcCard(tcCard) ?? Task.FromResult(new MmaTcCardObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> SearchHistoryVessels(ApiParams apiParams)
    {
        var vesselSearchParams = apiParams.ParseFirstParameter<VesselSearchParams>();
        // With no core, the result is an empty list of vessel names, not null.
        var vessels = await (mmaMainCore?.SearchHistoryVessels(vesselSearchParams) ?? Task.FromResult(new System.Collections.Generic.List<string>()));
        return new ApiResult(vessels);
    }

    private async Task<ApiResult> SearchOpenHistories(ApiParams apiParams)
    {
        var obj = apiParams.ParseFirstParameter<VesselSearchParams>();
        var result = await (mmaMainCore?.SearchOpenHistories(obj) ?? Task.FromResult(new System.Collections.Generic.List<HistoryObj>()));
        return new ApiResult(result);
    }

    private ApiResult GetInitialData(ApiParams apiParams)
    {
        // BuildMailAccounts and BuildStatus call mmaMainCore directly, so this handler expects the
        // core to be set, unlike the null-checked properties below.
        var mailAccounts = BuildMailAccounts();
        var dwtPresets = cargoService.BuildPresets();
        var result = new MmaInitialDataObj()
        {
            MailAccounts = mailAccounts,
            DwtPresets = dwtPresets,
            Status = BuildStatus(),
            Analysis = BuildAnalysis(),
            CurrentCardId = mmaMainCore?.CurrentCardId,
            HasLocalData = mmaMainCore?.GetAllLocalMessageHead() != null
        };
        return new ApiResult(result);
    }

    private System.Collections.Generic.List<MmaMailAccountObj> BuildMailAccounts()
    {
        var accounts = mmaMainCore.GetMailAccounts();
        return accounts.Select(t => new MmaMailAccountObj(t)).ToList();
    }

    internal MmaStatusObj BuildStatus()
    {
        // The status tuple is mapped by position: Item1 is converted to the Code string, and Item2
        // to Item4 fill Text, CanRefresh and IsMutating.
        var s = mmaMainCore.BuildStatus();
        return new MmaStatusObj()
        {
            Code = s.Item1.ToString(),
            Text = s.Item2,
            CanRefresh = s.Item3,
            IsMutating = s.Item4
        };
    }

    internal MmaAnalysisObj BuildAnalysis()
    {
        var mmaVM = ViewModelLocator.Instance.MmaVM;
        return new MmaAnalysisObj()
        {
            HasValue = (mmaVM.MessagesAnalysisVM != null),
            MessageCount = mmaVM.MessageCount,
            IncomingMessageCount = mmaVM.IncomingMessageCount
        };
    }

    private async Task<ApiResult> GetMatchingCard(ApiParams apiParams)
    {
        var result = await (mmaMainCore?.GetMatchingCard() ?? Task.FromResult(new MmaMatchingResultObj()));
        return new ApiResult(result);
    }

    private async Task<ApiResult> SearchMatchedCargoCards(ApiParams apiParams)
    {
        var vesselParams = apiParams.ParseFirstParameter<VesselSearchParams>();
        var searchResult = await (mmaMainCore?.SearchMatchedCardList(vesselParams) ?? Task.FromResult(new MmaMatchingResultObj()));

        // The search result is copied into a list. A null result becomes an empty collection, so
        // the client always gets a list.
        return new ApiResult(searchResult?.ToList() ?? []);
    }

    private async Task<ApiResult> SearchMatchedTcCards(ApiParams apiParams)
    {
        var vesselParams = apiParams.ParseFirstParameter<VesselSearchParams>();
        // This is the same search as for cargo cards, but TcKey is passed so that matching uses
        // the TC card list.
        var searchResult = await (mmaMainCore?.SearchMatchedCardList(vesselParams, TcKey) ?? Task.FromResult(new MmaMatchingResultObj()));

        return new ApiResult(searchResult?.ToList() ?? []);
    }
}
