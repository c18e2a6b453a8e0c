using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types.Mma.Ranking;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json;

// The ranking's pages (a saved or sent ranking filter's ranked cards, a page of them), the ranking
// filters saved and loaded, and the cargo card's block check: the handlers moved here from
// MmaCardController.FilterMoves, .FilterSearch, .TonnageSearch and .TonnageHistory (which stay out of the build, written against other models).
public partial class MmaCardController
{
    public async Task<ApiResult> GetRankingCardListUsingFilter(ApiParams request)
    {
        var reqObj = request.ParseFirstParameter<MmaFilterCardsRequestObj>();

        // The cast to int runs before the load and throws if FilterId is null, so nothing is
        // loaded.
        var (rankingCard, tonnage) = await MmaManager.LoadSearchByRankingCardViewMail(
                                                                        (int)reqObj.FilterId,
                                                                        reqObj.PageNumber,
                                                                        reqObj.FetchCount,
                                                                        Areas);

        // Sorting is recalculated from the loaded card and tonnage, so the load has to finish
        // first; this step needs both values.
        var rankingCardRecalculateResult = await RunAsyncOperation(() => MmaManager.RecalculateMoveFilterCardSorting(reqObj.OrderDirection, rankingCard, tonnage));

        // The page gets the recalculated result, the tonnage table, and the manager's PageParam
        // read after the recalculation, so it sees the paging state as that call left it.
        var auto = new { rankingCardRecalculateResult, table = tonnage.Table, pageParam = MmaManager.PageParam };

        return Result(auto);
    }

    public async Task<ApiResult> GetTonnageRankingCardListUsingFilter(ApiParams request)
    {
        var reqObj = request.ParseFirstParameter<MmaTonnageRankingSearchRequestObj>();

        // The filter is passed as its JSON text rather than as an object, and PageNumber and
        // FetchCount go through uncast.
        var (rankingCard, tonnage) = await MmaManager.LoadSearchByTonnageRankingCardViewMail(
                                                                            JsonConvert.SerializeObject(reqObj.Filter.ToRankingFilter())
                                                                            , reqObj.PageNumber
                                                                            , reqObj.FetchCount
                                                                            , Areas);

        var rankingCardRecalculateResult = await RunAsyncOperation(() => MmaManager.RecalculateMoveFilterCardSorting(reqObj.OrderDirection, rankingCard, tonnage));

        var auto = new { rankingCardRecalculateResult, table = tonnage.Table, pageParam = MmaManager.PageParam };

        return Result(auto);
    }

    public async Task<ApiResult> SaveTonnageRankingFilter(ApiParams apiParams)
    {
        var request = apiParams.ParseFirstParameter<MmaSaveTonnageRankingFilterRequestObj>();

        // The request filter is converted before saving; a request without Filter fails here.
        var filter = await MmaManager.SaveTonnageRankingFilter(request.Filter.ToRankingFilter());

        return Result(MmaTonnageRankingFilterObj.From(filter));
    }

    private async Task<ApiResult> CheckRankingBlock(ApiParams parameters)
    {
        MmaMatchedSearchRequestObj request = parameters.ParseFirstParameter<MmaMatchedSearchRequestObj>();
        MmaManagerVM manager = MmaManager;
        // The reason is nullable and is passed to the client unchanged, so a null result also
        // reaches the client as an empty block reason.
        RankingBlockReason? reason = manager.GetRankingBlockReason(await CargoVoyage(request), Areas);
        return Result(new MmaRankingBlockCheckObj
        {
            BlockReason = reason
        });
    }

    private async Task<ApiResult> LoadTonnageRankingFilter(ApiParams p)
    {
        return await mmaMainCore.LoadTonnageRankingFilter(p);
    }

    private async Task<ApiResult> LoadTonnageRankingFilters(ApiParams p)
    {
        return await mmaMainCore.LoadTonnageRankingFilters(p);
    }
}
