using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.Types;

public partial class MmaCardController
{
    private MmaMainCore core;

    /// <summary>The analysis that the program made, as the page works on it; null before there is one.</summary>
    private MmaMainCore mmaMainCore => MmaManager == null ? null : core ??= new MmaMainCore(MmaManager);

    /// <summary>An answer whose data is a set of named values.</summary>
    private static ApiResult NewApiResult() => ApiResult.Success(new Dictionary<string, object>());

    /// <summary>The nodes of one of the card database's trees (by table), each made by the given function from its id, name and parent.</summary>
    private async Task<List<T>> GetMmaNodes<T>(string table, System.Func<int, string, int?, T> make)
    {
        var resultObj = await JaldevoDb.ExecProcsync<CallGetMmaNodesObj>(new CallGetMmaNodesProcObj { TABLE = table });
        return resultObj.TableGr.T1.Select(row => make(row.UID, row.NAME, row.UID_PRT)).ToList();
    }

    /// <summary>The tonnage cards that hold every word of the expression and that the request's filter admits, a page of them.</summary>
    private async Task<ApiResult> SearchCards(string[] expression, MmaCardController item, MmaTonnageSearchRequestObj msg)
    {
        var core = item.mmaMainCore ?? throw new System.InvalidOperationException("The mail analysis has not started.");
        return ApiResult.Success(await core.SearchTonnageCards(msg.Filter?.ToTonnageFilter(), expression, msg));
    }

    /// <summary>
    /// The AIS vessels that the request's filter admits (the server reads its DWT range, the
    /// vessel type is read here by the AIS type groups), or all of them for the whole map.
    /// </summary>
    private async Task<ApiResult> RunAisSearch(ApiParams a, bool fullMap)
    {
        var filter = fullMap ? null : a.ParseFirstParameter<MmaAisSearchRequestObj>().Filter;
        var type = filter?.ToAisFilter().VesselType;
        var vessels = (await ReportedAisVessels(filter))
            .Where(v => type == null || MmaManager.GetAisVesselTypeGroup(v.MarketType) == type).ToList();
        return ApiResult.Success(new MmaAisSearchResultObj
        {
            TotalCount = vessels.Count,
            Items = vessels.Select(v => MmaAisVesselObj.From(v, false, null)).ToList(),
        });
    }

    /// <summary>The AIS vessels that the server reports whose name holds the text (all, without one).</summary>
    internal async Task<List<AisVessel>> SearchTonnageVessels(string vesselName)
        => (await ReportedAisVessels(null))
            .Where(v => string.IsNullOrEmpty(vesselName) || (v.VesselName ?? string.Empty).IndexOf(vesselName, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();

    /// <summary>The AIS vessels that the server reports within the filter's DWT range (all, without a filter).</summary>
    private static Task<List<AisVessel>> ReportedAisVessels(MmaAisFilterObj filter)
        => WebClient.GetInstance().PostAsync<List<AisVessel>>("api/mma/ais/search", new { Filter = filter });
}
