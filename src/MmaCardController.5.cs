using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LanvaNo;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.App;
using Jaldevo.App.Web;

public partial class MmaCardController
{
    private async Task<ApiResult> SearchMatchedTonnageCards(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            // The cast fails with an exception if the incoming parameters are not a matched search
            // request.
            MmaSearchRequestObj req = BuildSearchRequest((MmaMatchedSearchRequestObj)apiParams);
            MmaMatchedSearchResultObj res = new MmaMatchedSearchResultObj();

            var rows = MmaMatchedTcOrderCards.Search(req);
            var cards = BuildTonnageCardsById(rows);

            res.TonnageCards = cards;

            return Wrap(res);
        });
    }

    /// <summary>
    /// Copies only the fields the search uses; list fields such as SearchStrings and DateRanges are
    /// shared with the incoming filter, not cloned.
    /// </summary>
    private MmaSearchRequestObj BuildSearchRequest(MmaMatchedSearchRequestObj filter)
    {
        MmaSearchRequestObj items = new MmaSearchRequestObj();

        items.CpID = filter.CpID; 
        items.State = filter.State;
        items.Target = filter.Target;
        items.SearchStrings = filter.SearchStrings;
        items.DateRanges = filter.DateRanges;
        items.Conditions = filter.Conditions;

        return items;
    }

    // 데이터는 의미가 없으나 상태만 체크하는 용도
    private MmaSearchResultObj<T> CreateEmptySearchResult<T>()
    {
        // Page number and page count of zero mark the result as a status-only reply with no data.
        return new MmaSearchResultObj<T>() { PageNumber = 0, PageCount = 0 };
    }

    private ApiResult GetRankingRouteOptions (ApiParams apiParams)
    {
        // Route options are kept per Cp preference, so reading and saving always go through the
        // same CpPref(mmaState) entry.
        MmaSaveRankingRouteOptionsRequestObj res = MmaTonnageRankingRoute.CpPref(mmaState).RouteOptionsObj;

        return Wrap(res);
    }

    private ApiResult SaveRankingRouteOptions (ApiParams apiParams)
    {
        MmaSaveRankingRouteOptionsRequestObj param = (MmaSaveRankingRouteOptionsRequestObj)apiParams;

        // The request object itself is stored as the saved options and is handed back unchanged by
        // GetRankingRouteOptions.
        MmaTonnageRankingRoute.CpPref(mmaState).RouteOptionsObj = param;

        return Result();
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
            var param = (MmaRequestWithMessage)apiParams;

            // The check always answers with the empty status result; the message in the parameters
            // is not read.
            MmaSearchResultObj<object> result = CreateEmptySearchResult<object>();

            return Wrap(result);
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
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingResultObj res = new MmaTonnageRankingResultObj();


            // When the target is the ranking itself and no log connection string is set, an empty
            // result is returned with no cards and no error, so the caller cannot tell this case
            // from a ranking that found nothing.
            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            // WithTcID and TcID are passed through unchanged; which single card they add or keep
            // is decided inside MakeTonnageCardsFull.
            res.TonnageCards = MakeTonnageCardsFull(param.WithTcID, param.TcID).TonnageCards;
            // The error is read from the static ranking state after the cards are built, so it
            // reflects this run only if no other ranking runs in between.
            res.Error = MmaTonnageRanking.Error;

            return Wrap(res);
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
            var param = (MmaRequestWithMessage)apiParams;

            MmaSearchResultObj<object> result = CreateEmptySearchResult<object>();

            return Wrap(result);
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
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingFilterResultObj res = new MmaTonnageRankingFilterResultObj();

            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            res.TonnageCards = MakeTonnageCardsFull(param.WithTcID, param.TcID).TonnageCards;
            // The filter is built from the same request after the cards, so both parts of the
            // result come from one parameter set.
            res.Filter = MakeTonnageFilterFull(param);

            res.Error = MmaTonnageRankingFilter.Error;

            return Wrap(res);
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
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingSingleCardResultObj res = new MmaTonnageRankingSingleCardResultObj();

            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            MmaTonnageRankingError err;

            // On success the card is written straight into the result field through the out
            // argument, and the result goes back with IsRealError left false.
            if (MmaTonnageRanking.RecalculateCard(out res.TonnageCard, out err, param.TcID))
            {
                return Wrap(res);
            }

            // Only RealError sets the flag; every other error kind still returns an empty card,
            // with the flag false, so the caller can treat those as soft failures.
            res.IsRealError = err == MmaTonnageRankingError.RealError;

            // Every failure is logged with its error kind before returning, including the ones
            // that are not real errors.
            CpMmaLogger.WriteCpLog((CpMma)this.mmaState.CpVar, $"[MAKE TONNAGE RANKING CARD] Failed / {err}");

            return Wrap(res);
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
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingFilterSingleCardResultObj res = new MmaTonnageRankingFilterSingleCardResultObj();

            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            MmaTonnageRankingError err;

            // Unlike the plain ranking, the filter recalculation needs the current Cp object, its
            // name and the request filter, because the filter ranking does not keep them itself.
            if (MmaTonnageRankingFilter.RecalculateCard(out res.TonnageCard, out err, (CpMma)mmaState.CpVar, mmaState.CpVarName, param.TcID, param.Filter))
            {
                return Wrap(res);
            }

            res.IsRealError = err == MmaTonnageRankingError.RealError;

            CpMmaLogger.WriteCpLog((CpMma)this.mmaState.CpVar, $"[MAKE TONNAGE RANKING CARD] Failed / {err}");

            return Wrap(res);
        });
    }

    private async Task<ApiResult> GetTonnageRankingCard(ApiParams apiParams)
    { 
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingSingleCardResultObj res = new MmaTonnageRankingSingleCardResultObj();

            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            MmaTonnageRankingError err;

            if (MmaTonnageRanking.GetCard(out res.TonnageCard, out err, param.TcID))
            {
                return Wrap(res);
            }

            res.IsRealError = err == MmaTonnageRankingError.RealError;

            CpMmaLogger.WriteCpLog((CpMma)this.mmaState.CpVar, $"[MAKE TONNAGE RANKING CARD] Failed / {err}");

            return Wrap(res);
        });
    }

    private async Task<ApiResult> GetTonnageRankingFilterCard(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageRankingRequestObj param = (MmaTonnageRankingRequestObj)apiParams;

            MmaTonnageRankingFilterSingleCardResultObj res = new MmaTonnageRankingFilterSingleCardResultObj();

            if (param.Target == MmaSearchTarget.TonnageRanking && string.IsNullOrWhiteSpace(this.mmaState.CpLogCON))
            {
                return Wrap(res);
            }

            MmaTonnageRankingError err;

            // The request filter is cast to the log-filter variant, so a filter of any other
            // concrete type throws here and fails the whole call.
            if (MmaTonnageRankingFilter.GetCard(out res.TonnageCard, (CpMma)this.mmaState.CpVar, mmaState.CpVarName, out err, (MmaTonnageRankingFilterWithLogFilters)param.Filter, param.TcID))
            {
                return Wrap(res);
            }

            res.IsRealError = err == MmaTonnageRankingError.RealError;

            CpMmaLogger.WriteCpLog((CpMma)this.mmaState.CpVar, $"[MAKE TONNAGE RANKING CARD] Failed / {err}");

            return Wrap(res);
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
        // ToDictionary throws on a repeated TcID, so the search rows must hold each vessel card at
        // most once; an empty row list gives an empty dictionary.
        return rows.ToDictionary(x => x.TcID, MmaTonnageCardObj.From);
    }

    private async Task<ApiResult> LoadTcFilter(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageFilterSingleCardRequestObj param = (MmaTonnageFilterSingleCardRequestObj)apiParams;

            MmaTonnageFilterSingleCardResultObj res = new MmaTonnageFilterSingleCardResultObj();

            // The filter is looked up by TcID alone, without the card's own settings.
            res.Filter = MmaTonnageCardFilter.SearchWithOutCardSettingTonnageFilter((CpMma)this.mmaState.CpVar, param.TcID).Filter;

            return Wrap(res);
        });
    }

    private async Task<ApiResult> LoadTcFilters(ApiParams apiParams)
    {
        return await RunAsyncOperation(async () =>
        {
            MmaTonnageFilterMultipleCardResultObj res = new MmaTonnageFilterMultipleCardResultObj();

            res.Filters = MmaTonnageCardFilter.LoadTonnageFilters((CpMma)this.mmaState.CpVar).Filters;

            return Wrap(res);
        });
    }
}
