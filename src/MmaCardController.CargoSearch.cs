using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Web;
using LanvaNo;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Types;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

public partial class MmaCardController
{
    #region res
    #region api(nos)
    #region search(all in one)
    #region search
    async Task<ApiResult> SearchCargoCards(ApiParams x)
    {
        // The null-forgiving operator only silences the compiler; a null request is not checked
        // here.
        var req = x.ParseFirstParameter<MmaCargoSearchRequestObj>()!;
        var option = req.Filter?.ToCargoFilter();
        return await SearchCargoCards(option, req);
    }

    /// <summary>
    /// Shared by the API handler and by internal callers that pass their own filter instead of the
    /// request's.
    /// </summary>
    internal async Task<ApiResult> SearchCargoCards(CargoFilter filter, MmaSearchRequestObj req)
    {
        var option = CreateOption(filter, req);
        var result = await JaldevoDb.ExecProcsync<MmaSearchResultObj<MmaCargoRecordWithMail>>(new CallSearchCargoProcObj() { OPTION = option });
        return ApiResult.Success(ToSearchResult(result, MmaCargoCardObj.From))!;
    }
    #endregion
    #region combine
    /// <summary>
    /// Only the items are converted; the total, page count and page number are copied unchanged
    /// from the source page.
    /// </summary>
    MmaSearchResultObj<T> ToSearchResult<T0, T>(MmaSearchResultObj<T0> x, Func<T0, T> y)
        => new()
        {
            Items = x.Items.Select(y).ToList(),
            TotalCount = x.TotalCount,
            PageCount = x.PageCount,
            PageNumber = x.PageNumber,
        };
    #endregion
    #region create option
    /// <summary>The search as the card database's procedure takes it (JSON): the filter, the words, the flags and the page.</summary>
    string CreateOption(CargoFilter filter, MmaSearchRequestObj x)
        => Newtonsoft.Json.JsonConvert.SerializeObject(new { Filter = filter, x.Keyword, x.Starred, x.HasMemo, x.PageNumber, x.FetchCount });
    #endregion
    #endregion
    #region load
    async Task<ApiResult> LoadCargoFilter(ApiParams x)
    {
        var index = x.ParseFirstParameter<int>()!;
        var result = await LoadCargoFilterAsync(index);
        return ApiResult.Success(result);
    }

    async Task<ApiResult> LoadCargoFilters(ApiParams x)
    {
        var nodes = await LoadFilterNodesAsync();
        return ApiResult.Success(nodes);
    }
    #endregion
    #region edit
    async Task<ApiResult> CreateCargoFilter(ApiParams x)
    {
        var parentIndex = x.ParseFirstParameter<int>()!;
        var new_id = await CreateCargoFilterAsync(parentIndex);
        return ApiResult.Success(new_id);
    }

    async Task<ApiResult> SaveCargoFilter(ApiParams x)
    {
        var obj = x.ParseFirstParameter<MmaSaveCargoFilterRequestObj>()!;
        var filter = obj.Filter?.ToCargoFilter() ?? new CargoFilter();
        filter.Name = obj.Name ?? filter.Name;
        // A filter without an id is a new one (at the root); the id returned here is what the
        // caller gets back.
        var index = await SaveCargoFilterAsync(filter);
        return ApiResult.Success(index);
    }

    async Task<ApiResult> RenameCargoFilter(ApiParams x)
    {
        var arg = x.ParseFirstParameter<MmaFilterNameRequestObj>()!;
        var index = arg.FilterId;
        var name = arg.Name!;
        await RenameCargoFilterAsync(index, name);
        return ApiResult.Success(true);
    }

    async Task<ApiResult> DeleteCargoFilter(ApiParams x)
    {
        var index = x.ParseFirstParameter<int>()!;
        await DeleteCargoFilterAsync(index);
        return ApiResult.Success(true);
    }

    async Task<ApiResult> MoveCargoFilter(ApiParams x)
    {
        var obj = x.ParseFirstParameter<MmaMoveFilterRequestObj>()!;
        // The target is the filter's new parent (none: the root); the tree keeps no order among a
        // parent's filters, so InsertBefore has nothing to place.
        await MoveCargoFilterAsync(obj.FilterId, obj.TargetFilterId);
        return ApiResult.Success(true);
    }
    #endregion
    #endregion
    #region control
    async Task<ApiResult> SetCargoFilterUseAlarm(ApiParams x)
    {
        var obj = x.ParseFirstParameter<MmaFilterAlarmRequestObj>()!;
        var index = obj.FilterId;
        var useAlarm = obj.UseAlarm is true;
        await SetCargoFilterNodeUseAlarm(index, useAlarm);
        return ApiResult.Success();
    }
    #endregion
    #region data
    async Task<ApiResult> GetCargoCardItem(ApiParams x)
    {
        var index = x.ParseFirstParameter<int>()!;
        var card = await MmaManager.Manager.Service.GetCardAsync<MmaCargoRecordWithMail>(CargoKey, index);
        // A missing card is still a success whose value is false, so the client must check the
        // value's type, not the success flag.
        if (card == null)
            return ApiResult.Success(false);
        var result = MmaCargoCardObj.From(card);
        return ApiResult.Success(result);
    }

    async Task<ApiResult> ClearCargoNewCard(ApiParams x)
    {
        // The index is nullable and a null (all cargo cards) is passed through unchanged to
        // ClearCargoNewCardAsync.
        var index = x.ParseFirstParameter<int?>();
        await ClearCargoNewCardAsync(index);
        return ApiResult.Success();
    }
    #endregion
    #endregion
}
