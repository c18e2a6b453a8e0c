using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json;
using System.Threading.Tasks;

public partial class MmaCardController
{
    public async Task<ApiResult> GetMoveFilterCard(ApiParams request)
    {
        MmaMoveFilterRequestObj reqObj = request.GetObject<MmaMoveFilterRequestObj>();

        // The same request type serves cargo and tonnage moves; only the manager call differs. A
        // null id fails the cast before anything moves.
        await MmaManager.MoveFilterCard((int)reqObj.filterCardId, (int)reqObj.targetFilterCardId, reqObj.moveType);

        return JaldevoResult.Ok();
    }

    public async Task<ApiResult> GetMoveTonnageFilterCard(ApiParams request)
    {
        MmaMoveFilterRequestObj reqObj = request.GetObject<MmaMoveFilterRequestObj>();

        await MmaManager.MoveTonnageFilterCard((int)reqObj.filterCardId, (int)reqObj.targetFilterCardId, reqObj.moveType);

        return JaldevoResult.Ok();
    }

    public async Task<ApiResult> GetRankingCardListUsingFilter(ApiParams request)
    {
        var reqObj = request.GetObject<MmaRankingCardRequestObj>();

        // The casts to int run before the load and throw if filterCardId or pageNumber is null or
        // too large, so nothing is loaded.
        var (rankingCard, tonnage) = await MmaManager.LoadSearchByRankingCardViewMail(
                                                                        (int)reqObj.filterCardId,
                                                                        reqObj.filterName,
                                                                        (int)reqObj.pageNumber,
                                                                        reqObj.detailTabMain,
                                                                        reqObj.detailTabMail,
                                                                        reqObj.detailTabFile,
                                                                        reqObj.cardType,
                                                                        reqObj.sorting);

        // Sorting is recalculated from the loaded card and tonnage, so the load has to finish
        // first; this step needs both values.
        var rankingCardRecalculateResult = await RunAsyncOperation(() => MmaManager.RecalculateMoveFilterCardSorting(reqObj, rankingCard, tonnage));

        // The page gets the recalculated result, the tonnage table, and the manager's PageParam
        // read after the recalculation, so it sees the paging state as that call left it.
        var auto = new { rankingCardRecalculateResult, table = tonnage.Table, pageParam = MmaManager.PageParam };

        return JaldevoResult.Ok(auto);
    }

    public async Task<ApiResult> GetTonnageRankingCardListUsingFilter(ApiParams request)
    {
        var reqObj = request.GetObject<MmaTonnageRankingFilterCardRequestObj>();

        // filterData is passed as its JSON text rather than as an object, and pageNumber and
        // pageItemCount go through uncast.
        var (rankingCard, tonnage) = await MmaManager.LoadSearchByTonnageRankingCardViewMail(
                                                                            (int)reqObj.mainTabId
                                                                            , JsonConvert.SerializeObject(reqObj.filterData)
                                                                            , reqObj.pageNumber
                                                                            , reqObj.pageItemCount);

        var rankingCardRecalculateResult = await RunAsyncOperation(() => MmaManager.RecalculateMoveTonnageFilterCardSorting(reqObj, rankingCard, tonnage));

        var auto = new { rankingCardRecalculateResult, table = tonnage.Table, pageParam = MmaManager.PageParam };

        return JaldevoResult.Ok(auto);
    }

    public async Task<ApiResult> GetTrimsAddFilterName(ApiParams request)
    {
        MmaFilterNameRequestObj reqObj = request.GetObject<MmaFilterNameRequestObj>();

        await MmaManager.AddFilterName((int)reqObj.filterCardId, reqObj.filterName);

        return JaldevoResult.Ok();
    }

    public async Task<ApiResult> GetTrimsTonnageAddFilterName(ApiParams request)
    {
        MmaFilterNameRequestObj reqObj = request.GetObject<MmaFilterNameRequestObj>();

        // The tonnage variant goes to TonAddFilterName; the request shape matches the cargo
        // handler's.
        await MmaManager.TonAddFilterName((int)reqObj.filterCardId, reqObj.filterName);

        return JaldevoResult.Ok();
    }
}
