using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types.Mma.Ranking;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.App.Web;

public partial class MmaCardController
{
    private async Task<ApiResult> SearchMatchedTonnageCards(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaMatchedSearchRequestObj req = apiParams.ParseFirstParameter<MmaMatchedSearchRequestObj>();

            var rows = await MatchedTonnage(req);
            var cards = BuildTonnageCardsById(rows);

            return Result(cards.Values.ToList());
        });
    }

    /// <summary>The tonnage cards that fit the request's cargo card within its DWT and date ranges.</summary>
    private Task<List<MmaTonnageRecordWithMail>> MatchedTonnage(MmaMatchedSearchRequestObj filter)
        => MmaManager.Manager.Service.MatchAsync<MmaTonnageRecordWithMail>(CargoKey, filter.CardId.Value, TonnageKey, filter.DwtOrQuantityRange, filter.DateRange);

    /// <summary>The voyage of the request's cargo card.</summary>
    private async Task<MmaManagerVM.RankingVoyage> CargoVoyage(MmaMatchedSearchRequestObj filter)
        => MmaManagerVM.RankingVoyage.From(await MmaManager.Manager.Service.GetCardAsync<MmaCargoRecordWithMail>(CargoKey, filter.CardId.Value));

    /// <summary>The ports whose positions the ranking measures between.</summary>
    private static AreaManagerVM Areas => ViewModelLocator.Instance.AreaManagerVM;


    private ApiResult GetRankingRouteOptions (ApiParams apiParams)
    {
        // Route options are kept on the analysis, so reading and saving always go through the
        // same entry.
        MmaSaveRankingRouteOptionsRequestObj res = new MmaSaveRankingRouteOptionsRequestObj { RouteOptions = MmaManager.RankingRouteOptions };

        return Result(res);
    }

    private ApiResult SaveRankingRouteOptions (ApiParams apiParams)
    {
        MmaSaveRankingRouteOptionsRequestObj param = apiParams.ParseFirstParameter<MmaSaveRankingRouteOptionsRequestObj>();

        // The request's options are stored as they are and are handed back unchanged by
        // GetRankingRouteOptions.
        MmaManager.RankingRouteOptions = param.RouteOptions;

        return Result(null);
    }

    /// <summary>
    /// 검색 대상 데이터에 문제가 없는지 검사하는 API
    /// </summary>
    /// <param name="apiParams">검색 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> GetTonnageRankingCheckResult(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            var param = apiParams.ParseFirstParameter<MmaRankingRequestObj>();

            // The check answers why the cargo card's voyage ranks no tonnage, or no reason.
            MmaRankingBlockCheckObj result = new MmaRankingBlockCheckObj { BlockReason = MmaManager.GetRankingBlockReason(await CargoVoyage(param), Areas) };

            return Result(result);
        });
    }

    /// <summary>
    /// 일반 랭킹 메인 API
    /// </summary>
    /// <param name="apiParams">랭킹 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> RunTonnageRanking(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaRankingRequestObj param = apiParams.ParseFirstParameter<MmaRankingRequestObj>();

            MmaRankingResultObj res = new MmaRankingResultObj();
            var voyage = await CargoVoyage(param);

            // When the voyage can't rank (its block reason, which the check answers), an empty
            // result is returned with no cards.
            if (MmaManager.GetRankingBlockReason(voyage, Areas) != null)
            {
                return Result(res);
            }

            // The matched tonnage cards are ranked against the cargo card's voyage.
            var rows = await MatchedTonnage(param);
            res = MmaRankingResultObj.From(MmaManager.RankTonnage(voyage, rows, Areas), BuildTonnageCardsById(rows), new List<string>());

            return Result(res);
        });
    }


    /// <summary>
    /// 검색 대상 데이터에 문제가 없는지 검사하는 API (필터 전용)
    /// </summary>
    /// <param name="apiParams">검색 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> GetTonnageRankingFilterCheckResult(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            var param = apiParams.ParseFirstParameter<MmaTonnageRankingFilterRequestObj>();

            MmaRankingBlockCheckObj result = new MmaRankingBlockCheckObj { BlockReason = MmaManager.GetRankingBlockReason(MmaManagerVM.RankingVoyage.From(param.Filter.ToRankingFilter()), Areas) };

            return Result(result);
        });
    }

    /// <summary>
    /// TC 필터 전용 랭킹 메인 API
    /// </summary>
    /// <param name="apiParams">랭킹 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> RunTonnageRankingFilter(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageRankingFilterRunRequestObj param = apiParams.ParseFirstParameter<MmaTonnageRankingFilterRunRequestObj>();

            MmaRankingResultObj res = new MmaRankingResultObj();
            var filter = param.Filter.ToRankingFilter();
            var voyage = MmaManagerVM.RankingVoyage.From(filter);

            if (MmaManager.GetRankingBlockReason(voyage, Areas) != null)
            {
                return Result(res);
            }

            // The cards are the ones the filter admits, ranked against the filter's own voyage, so
            // both parts of the result come from one parameter set.
            var rows = await MmaManager.GetRankingFilterTonnageCards(filter, param.Starred, param.HasMemo);
            res = MmaRankingResultObj.From(MmaManager.RankTonnage(voyage, rows, Areas), BuildTonnageCardsById(rows), new List<string>());

            return Result(res);
        });
    }

    /// <summary>
    /// 랭킹 개별 카드 재계산 API
    /// </summary>
    /// <param name="apiParams">타깃, TC ID 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> RecalculateTonnageRankingCard(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaRankingCardRequestObj param = apiParams.ParseFirstParameter<MmaRankingCardRequestObj>();

            // The card is ranked again among the request's ranked cards, against the cargo card's
            // voyage; a card that can't be ranked comes back as unavailable, with its reasons.
            return await RankCard(await CargoVoyage(param), param.RankPositions, param.TonnageCardId);
        });
    }

    /// <summary>
    /// 랭킹 개별 카드 재계산 API (필터 전용)
    /// </summary>
    /// <param name="apiParams">타깃, TC ID 파라미터</param>
    /// <returns>ApiResult 객체</returns>
    private async Task<ApiResult> RecalculateTonnageRankingFilterCard(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageRankingFilterCardRequestObj param = apiParams.ParseFirstParameter<MmaTonnageRankingFilterCardRequestObj>();

            // Unlike the plain ranking, the filter recalculation needs the request filter, because
            // the filter ranking does not keep it itself.
            return await RankCard(MmaManagerVM.RankingVoyage.From(param.Filter.ToRankingFilter()), param.RankPositions, param.TonnageCardId);
        });
    }

    private async Task<ApiResult> GetTonnageRankingCard(ApiParams apiParams)
    { 
        return await RunAsyncOperation(async () =>
        {
            MmaRankingCardRequestObj param = apiParams.ParseFirstParameter<MmaRankingCardRequestObj>();

            return await RankCard(await CargoVoyage(param), param.RankPositions, param.TonnageCardId);
        });
    }

    private async Task<ApiResult> GetTonnageRankingFilterCard(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageRankingFilterCardRequestObj param = apiParams.ParseFirstParameter<MmaTonnageRankingFilterCardRequestObj>();

            return await RankCard(MmaManagerVM.RankingVoyage.From(param.Filter.ToRankingFilter()), param.RankPositions, param.TonnageCardId);
        });


    }

    /// <summary>
    /// Runs the operation and awaits it directly with no extra thread, so the body runs on the
    /// caller's context until its first await.
    /// </summary>
    private async Task<T> RunAsyncOperation<T>(Func<Task<T>> f)
    {
        return await f();
    }

    private Dictionary<int, MmaTonnageCardObj> BuildTonnageCardsById(List<MmaTonnageRecordWithMail> rows)
    {
        // ToDictionary throws on a repeated Id, so the search rows must hold each vessel card at
        // most once; an empty row list gives an empty dictionary.
        return rows.ToDictionary(x => x.Id, MmaTonnageCardObj.From);
    }

    /// <summary>The card ranked among the ranked cards (its own place, or why it can't be ranked) against the voyage.</summary>
    private async Task<ApiResult> RankCard(MmaManagerVM.RankingVoyage voyage, List<RankPosition> positions, int? cardId)
    {
        var rows = new List<MmaTonnageRecordWithMail>();
        foreach (var id in (positions ?? new List<RankPosition>()).Select(p => p.CardId).Append(cardId.Value).Distinct())
            rows.Add(await MmaManager.Manager.Service.GetCardAsync<MmaTonnageRecordWithMail>(TonnageKey, id) ?? throw new InvalidOperationException("The card no longer exists."));
        var recalculation = MmaManager.RecalculateRankingCard(voyage, rows, cardId.Value, Areas);
        return Result(MmaRankingCardRecalculationObj.From(recalculation, BuildTonnageCardsById(rows)[cardId.Value], new List<string>()));
    }

    private async Task<ApiResult> LoadTcFilter(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaFilterRequestObj param = apiParams.ParseFirstParameter<MmaFilterRequestObj>();

            // The filter is looked up by its id alone.
            return NewApiResult().SetData("filter", MmaTonnageFilterObj.From(await MmaManager.GetMmaTonnageFilter(param.FilterId.Value)));
        });
    }

    private async Task<ApiResult> LoadTcFilters(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            return NewApiResult().SetData("filters", (await MmaManager.GetAllMmaTonnageFilter()).Select(MmaTonnageFilterObj.From).ToList());
        });
    }
}
