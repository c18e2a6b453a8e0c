using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Web;
using LanvaNo;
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
        var req = ApiValueHelper.GetConvertedParam<MmaCargoSearchRequestObj>(x)!;
        var option = await Model.Project.Mma.LoadCargoOptionAsync();
        return await SearchCargoCards(option, req);
    }

    /// <summary>
    /// Shared by the API handler and by internal callers that pass their own filter instead of the
    /// loaded cargo option.
    /// </summary>
    internal async Task<ApiResult> SearchCargoCards(CargoFilter filter, MmaSearchRequestObj req)
    {
        var option = CreateOption(filter, req);
        // A Model of 0 searches cargo cards; every other value searches packing-list cards and
        // returns packing card items, so a new model value falls into the packing branch.
        if(req.Model == 0)
        {
            var result = await Model.Project.Mma.SearchCargoCardsAsync(option);
            return ApiResultHelper.Success(ToSearchResult(result, i => i.AsMmaCargoCardItemObj(LoadFilterHint)))!;
        }
        else
        {
            var result = await Model.Project.Mma.SearchCargoCardsAsync(option, MmaPackingListModel.Packing);
            return ApiResultHelper.Success(ToSearchResult(result, i => i.AsMmaPackingCardItemObj()))!;
        }
    }
    #endregion
    #region combine
    /// <summary>
    /// Only the items are converted; the total, page count and page number are copied unchanged
    /// from the source page.
    /// </summary>
    MmaSearchResultObj<MmaCardSelectionItemObj<T>> ToSearchResult<T0, T>(MmaManagerVM.CardSelectionPage<T0> x, Func<T0, T> y)
        => new()
        {
            Items = x.Items.Select(x => new MmaCardSelectionItemObj<T>
            {
                Item = y(x.card),
                Title = x.title,
            }).ToList(),
            TotalCount = x.TotalCount,
            PageCount = x.PageCount,
            PageNumber = x.PageNumber,
        };
    #endregion
    #region create option
    CargoSearchOption CreateOption(CargoFilter filter, MmaSearchRequestObj x)
    {
        var obj = Model.Project.Mma.CargoSearchOption.Create();
        // Paging is set before the filter so the page size and number come from the request, not
        // the filter.
        obj.SetPage(x.PageNumber, x.Size);
        obj.SetSearchText(x.SearchText);
        obj.SetTags(x.SearchAllTags, x.TagIndexes);
        obj.SetAreas(x.SearchAllAreas, x.PackingListAreas, x.MmaSearchAreaType, x.MmaStatus);
        obj.SetClasses(x.SearchAllClasses, x.ClassIndexes);
        obj.SetProperties(x.SearchAllProperties, x.Properties);
        obj.SetSort(x.Sort);
        obj.SetFilter(filter);
        return obj;
    }
    #endregion
    #endregion
    #region load
    async Task<ApiResult> LoadCargoFilter(ApiParams x)
    {
        var index = ApiValueHelper.GetConvertedParam<int>(x)!;
        var result = await LoadCargoFilterAsync(index);
        return ApiResultHelper.Success(result);
    }

    async Task<ApiResult> LoadCargoFilters(ApiParams x)
    {
        var nodes = await LoadFilterNodesAsync();
        return ApiResultHelper.Success(nodes);
    }
    #endregion
    #region edit
    async Task<ApiResult> CreateCargoFilter(ApiParams x)
    {
        var parentIndex = ApiValueHelper.GetConvertedParam<int>(x)!;
        var new_id = await CreateCargoFilterAsync(parentIndex);
        return ApiResultHelper.Success(new_id);
    }

    async Task<ApiResult> SaveCargoFilter(ApiParams x)
    {
        var obj = ApiValueHelper.GetConvertedParam<MmaCargoFilterSaveRequestObj>(x)!;
        // Comparing with true makes an unset usage flag count as off.
        var useAlarm = Model.Project.Usage.UseAlarm == true;
        var useLimit = Model.Project.Usage.UseLimit == true;
        var option = Model.Project.Mma.CargoSearchOption.Create();
        option.SetFilter(useAlarm, false);
        option.SetMultiClassSearchMode(true, true);
        option.SetMultiValueSearchMode(false, false, false, false);
        var filter = new CargoFilter(null, useAlarm, useLimit);
        // The option is configured and the first cargo page loaded before BeginEdit, which
        // receives this same option.
        await Model.Project.Mma.LoadCargoCardsFirstPageAsync(option, MmaPackingListModel.Cargo);
        var editor = filter.BeginEdit(true, option);
        editor.SetTagsSearchAll(obj.TagsSearchAll == true);
        editor.SetTags(obj.TagIndexes!);
        editor.SetAreas(obj.AreaType ?? MmaSearchAreaType.None);
        editor.SetUserAreas(obj.Areas!);
        editor.SetClassesSearchAll(obj.ClassesSearchAll == true);
        editor.SetClasses(obj.ClassIndexes!);
        // Null properties become an empty list, while tag, area and class lists are passed on as
        // received.
        editor.SetPropertyDetails(obj.Properties ?? new List<PropertyHistoryItem.PropertyDetail>());
        editor.Apply();
        // New filters always go under LastParentIndex; the index returned here is what the caller
        // gets back.
        var index = filter.Save(CargoFilter.LastParentIndex);
        await SaveCargoFiltersAsync();
        return ApiResultHelper.Success(index);
    }

    async Task<ApiResult> RenameCargoFilter(ApiParams x)
    {
        var arg = ApiValueHelper.GetConvertedParam<MmaCargoFilterRenameRequestObj>(x)!;
        var index = arg.Index;
        var name = arg.Name!;
        await RenameCargoFilterAsync(index, name);
        return ApiResultHelper.Success(true);
    }

    async Task<ApiResult> DeleteCargoFilter(ApiParams x)
    {
        var index = ApiValueHelper.GetConvertedParam<int>(x)!;
        DeleteCargoFilter(index);
        await SaveCargoFiltersAsync();
        return ApiResultHelper.Success(true);
    }

    async Task<ApiResult> MoveCargoFilter(ApiParams x)
    {
        var obj = ApiValueHelper.GetConvertedParam<MmaCargoFilterMoveRequestObj>(x)!;
        // The row handle is looked up from the same target parent index passed alongside it.
        MoveCargoFilter(obj.SourceIndex, obj.TargetParentIndex, TryGetRowHandle(obj.TargetParentIndex), obj.TargetInsertIndex, true);
        await SaveCargoFiltersAsync();
        return ApiResultHelper.Success(true);
    }
    #endregion
    #endregion
    #region control
    async Task<ApiResult> SetCargoFilterUseAlarm(ApiParams x)
    {
        var obj = ApiValueHelper.GetConvertedParam<MmaCargoFilterAlarmRequestObj>(x)!;
        // A missing Index switches the alarm on the LastParentIndex node.
        var index = obj.Index ?? CargoFilter.LastParentIndex;
        var useAlarm = obj.UseAlarm is true;
        SetCargoFilterNodeUseAlarm(index, useAlarm);
        // This persists through Save rather than SaveCargoFiltersAsync, unlike the other filter
        // edits.
        await Save();
        return ApiResultHelper.Success();
    }
    #endregion
    #region data
    async Task<ApiResult> GetCargoCardItem(ApiParams x)
    {
        var index = ApiValueHelper.GetConvertedParam<int>(x)!;
        var card = await Model.Project.Mma.TryGetCargoCardAsync(index);
        // A missing card is still a success whose value is false, so the client must check the
        // value's type, not the success flag.
        if (card == null)
            return ApiResultHelper.Success(false);
        var result = card.AsMmaCargoCardItemObj(LoadFilterHint);
        return ApiResultHelper.Success(result);
    }

    async Task<ApiResult> ClearCargoNewCard(ApiParams x)
    {
        // The index is nullable and a null is passed through unchanged to ClearCargoNewCardAsync.
        var index = ApiValueHelper.GetConvertedParam<int?>(x);
        await ClearCargoNewCardAsync(index);
        return ApiResultHelper.Success();
    }
    #endregion
    #endregion
}
