/*
 * Builds the filter data the Mma card view reads, using the ModuleViewModel for every lookup. Two
 * methods turn tonnage ranking filters into node objects. MmaTonnageGetFilterTreeAsync gathers
 * per-root node lists and expansion flags into a FilterTreeState and assembles the summary tree
 * roots from it. The two move endpoints read a JSON body and pass the selected unit code, project
 * code and direction on to matching overloads.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Mma;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class MmaCardController {
    async Task<List<MmaFilterNodeObj>> GetFilterAsync() {
        List<MmaFilterNodeObj> filterNodeObjs = [];
        var items = await GetTonnageRankingFiltersAsync(ModuleViewModel);
        // Each item is deconstructed into the filter itself and its two visibility flags, which
        // are copied onto the node unchanged.
        foreach (var (item, conditionVisible, validationVisible) in items) {
            var parsing = item;
            // The Id is forced non-null and cast to int, so a filter with a null Id makes the cast
            // throw instead of producing a node.
            filterNodeObjs.Add(new() {
                @Id = (int)parsing.Id!,
                @Name = parsing.Name,
                @Title = parsing.Title,
                @ConditionVisible = conditionVisible,
                @ValidationVisible = validationVisible
            });
        }
        return filterNodeObjs;
    }

    /// <summary>
    /// Returns the filters wrapped in a success result, converting each one through
    /// MmaTonnageRankingFilterObj.From in the order they were fetched.
    /// </summary>
    async Task<ApiResult> MmaGetFilterAsync() {
        var result = await GetMmaTonnageRankingFiltersAsync(ModuleViewModel);
        return ApiResult.Success(result
                                .Select(x=> MmaTonnageRankingFilterObj.From(x))
                                .ToList());
    }

    async Task<ApiResult> MmaTonnageGetFilterTreeAsync() {
        var vm = ModuleViewModel;
        var expandedByCardType = await GetOperatableInTransferringMovingShipToStockpileAsync(vm);
        var context = new FilterTreeState();
        // Maps the dock roots to card types: one dock uses Tonnage, two docks Cargo, three docks
        // Tc. The indexer throws if any of these card types is missing from the returned
        // dictionary.
        context.NodeExpansion = new Dictionary<string, bool> {
            { MmaFilterKey.RootFilterType_OneDock.GetDisplayName(), expandedByCardType[CardType.Tonnage] },
            { MmaFilterKey.RootFilterType_TwoDocks.GetDisplayName(), expandedByCardType[CardType.Cargo] },
            { MmaFilterKey.RootFilterType_ThreeDocks.GetDisplayName(), expandedByCardType[CardType.Tc] }
        };
        // Keyed by the same display names as NodeExpansion, plus the Single root, which has no
        // expansion entry.
        var filterNodes = new Dictionary<string, List<MmaFilterNodeObj>>();
        var singleFilterNodes = await GetSingleFilterNodesAsync();
        filterNodes[MmaFilterKey.RootFilterType_Single.GetDisplayName()] = singleFilterNodes;
        var oneDockFilterNodes = await GetOneDockTonnageFilterNodesAsync();
        filterNodes[MmaFilterKey.RootFilterType_OneDock.GetDisplayName()] = oneDockFilterNodes;
        var twoDocksFilterNodes = await GetTwoDocksTonnageFilterNodesAsync();
        filterNodes[MmaFilterKey.RootFilterType_TwoDocks.GetDisplayName()] = twoDocksFilterNodes;
        var ThreeDockFilterNodes = await GetThreeDocksTonnageFilterNodesAsync();
        filterNodes[MmaFilterKey.RootFilterType_ThreeDocks.GetDisplayName()] = ThreeDockFilterNodes;
        context.NodeFilters = filterNodes;

        var projectLocatingSummaryFilterNodes = new List<MmaTreeRootObj>();
        // The context is passed by ref, so a change one builder makes to it is what the next
        // builder receives. That makes the order of these calls significant.
        projectLocatingSummaryFilterNodes.Add(CreateFilterTreeRoot(StringResourceLoader.GetString(10877),
                                                                   StringResourceLoader.GetString(10829),
                                                                   true, false, ref context));
        projectLocatingSummaryFilterNodes.Add(CreateFilterTreeRoot(StringResourceLoader.GetString(10793),
                                                                   StringResourceLoader.GetString(10752),
                                                                   false, false, ref context));
        projectLocatingSummaryFilterNodes.Add(CreateCardFilterTreeRoot(ref context));

        // These two roots come from their own async builders and do not use the shared context.
        var operatableDocksFilterNodeRoot = await GetOperatableDocksFilterNodeRootAsync();
        projectLocatingSummaryFilterNodes.Add(operatableDocksFilterNodeRoot);
        var operatableInTransferringShipsFilterNodeRoot = await GetMmaSearchScopeTreeAsync();
        projectLocatingSummaryFilterNodes.Add(operatableInTransferringShipsFilterNodeRoot);
        projectLocatingSummaryFilterNodes.Add(CreateFilterTreeRoot(StringResourceLoader.GetString(10766),
                                                                   StringResourceLoader.GetString(11243),
                                                                   false, false, ref context));

        // The roots keep the order they were added, with the last resource-based root placed after
        // the dock and search-scope roots.
        var result = new MmaTreeObj {
            ProjectLocatingSummaryFilterNodes = projectLocatingSummaryFilterNodes
        };
        return ApiResult.Success(result);
    }

    async Task<ApiResult> MoveFilterAsync(ApiParams param) {
        var requestModelRequest = param.JsonBodyAs<MmaMoveFilterRequestObj>();
        var unitCode = requestModelRequest.SelectedUnitCode;
        // Both the unit code and the project code must be present, or the casts throw before the
        // move runs. Success returns Ok with no payload.
        await MoveFilterAsync(ModuleViewModel, (int)unitCode!,
                                                (int)requestModelRequest.SelectedProjectCode!,
                                                requestModelRequest.Direction);
        return ApiResult.Ok();
    }

    /// <summary>
    /// Same request shape and casts as MoveFilterAsync, but the work goes to the node-level
    /// overload.
    /// </summary>
    async Task<ApiResult> MoveFilterNodeAsync(ApiParams param) {
        var requestModelRequest = param.JsonBodyAs<MmaMoveFilterRequestObj>();
        var unitCode = requestModelRequest.SelectedUnitCode;
        await MoveFilterNodeAsync(ModuleViewModel, (int)unitCode!,
                                            (int)requestModelRequest.SelectedProjectCode!,
                                            requestModelRequest.Direction);
        return ApiResult.Ok();
    }
}
