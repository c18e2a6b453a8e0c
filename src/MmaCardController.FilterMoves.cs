/*
 * Each handler reads a request object from the call parameters, passes its card ids and values to
 * a MmaManager operation, and returns success once that operation completes. Two handlers move a
 * filter card relative to a target card and two add a filter name, each pair split between the
 * regular and tonnage variants.
 */
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json;
using System.Threading.Tasks;

public partial class MmaCardController
{
    public async Task<ApiResult> GetMoveFilterCard(ApiParams request)
    {
        MmaMoveFilterRequestObj reqObj = request.GetObject<MmaMoveFilterRequestObj>();

        // An exception from the awaited manager call propagates out of the handler, so Ok is
        // returned only after the move finishes without error.
        await MmaManager.MoveFilterCard((int)reqObj.filterCardId, (int)reqObj.targetFilterCardId, reqObj.moveType);

        return JaldevoResult.Ok();
    }

    public async Task<ApiResult> GetMoveTonnageFilterCard(ApiParams request)
    {
        MmaMoveFilterRequestObj reqObj = request.GetObject<MmaMoveFilterRequestObj>();

        await MmaManager.MoveTonnageFilterCard((int)reqObj.filterCardId, (int)reqObj.targetFilterCardId, reqObj.moveType);

        return JaldevoResult.Ok();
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

        await MmaManager.TonAddFilterName((int)reqObj.filterCardId, reqObj.filterName);

        return JaldevoResult.Ok();
    }
}
