/*
 * Serves the tonnage ranking filters to the page. Both handlers run a card-database procedure and
 * wrap the mapped result in an empty success result under a named key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Mma;

namespace LanvaNo.Web.Apps.Mma;

/// <summary>The ranking filters read, as the tonnage filters are (MmaCardController.TonnageFilters): through the card database's procedures.</summary>
internal partial class MmaMainCore
{
    public async Task<ApiResult> LoadTonnageRankingFilter(ApiParams p)
    {
        var filterObj = p.GetParam<MmaTonnageRankingFilterObj>("filter", null);
        // When the page sends no filter, the procedure gets a null id.
        var resultObj = await JaldevoDb.ExecProcsync<CallFilterObj<MmaTonnageRankingFilter>>(new CallTonnageRankingGetFilterProcObj() { UID_FLT = filterObj?.Id });
        // The page reads the single filter under the key "filter".
        return ApiResult.Success(new Dictionary<string, object>()).SetData("filter", MmaTonnageRankingFilterObj.From(resultObj.Res));
    }

    public async Task<ApiResult> LoadTonnageRankingFilters(ApiParams p)
    {
        var resultObj = await JaldevoDb.ExecProcsync<CallFilterObj<List<MmaTonnageRankingFilter>>>(new CallTonnageRankingGetFiltersProcObj());
        // Each row is mapped to the page object; the list goes out under "filters".
        return ApiResult.Success(new Dictionary<string, object>()).SetData("filters", resultObj.Res.Select(MmaTonnageRankingFilterObj.From).ToList());
    }
}
