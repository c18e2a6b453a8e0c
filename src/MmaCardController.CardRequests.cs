/*
 * Exposes cargo and Tc card operations as web API functions on the controller. Each handler reads
 * its JSON request body, passes the content value to the shared Manager, and wraps what comes back
 * in a successful ApiResult. List requests also pass the request's Super flag, while single-item
 * requests send only the content value. Only the range handler adds data of its own, combining a
 * lookup from elsewhere in this class with the manager's current matching settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.Web.Server;

public partial class MmaCardController
{
    [WebApiFunction]
    public async Task<ApiResult> RequestCargoCard(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        // Refreshes and then loads every cargo record for the content, and each record is mapped
        // to its output object before it is returned.
        var records = await Manager.RefreshCargoCardAndLoadAsync(reqObj.Content.Value, reqObj.Super);
        return ApiResult.Success(records.Select(MmaCargoCardObj.From).ToList());
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestCargoCardItem(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        var record = await Manager.RefreshCargoCardItemAndLoadAsync(reqObj.Content.Value);
        return ApiResult.Success(MmaCargoCardObj.From(record));
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestCargoProperty(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        var item = await Manager.RequestCargoPropertyCardAsync(reqObj.Content.Value);
        return ApiResult.Success(item);
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestCargoRange(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaMatchingCardRequestObj>();
        // The range lookup lives in another part of this partial class, and the manager's current
        // matching settings are then copied onto its result.
        var result = await RequestCargoRangeAsync(reqObj.Parent, reqObj.RangeIndex.Value);
        var option = Manager.MatchingOption;
        result.Project = option.Project;
        result.Option = option.Option;
        result.MatchingRange = option.MatchingRange.ToString();
        // Each manager range pair becomes an entry with a string Id and a Name, so a pair (3,
        // "Near") gives Id "3" and Name "Near".
        result.Ranges = Manager.MatchingRanges
            .Select(p => new MmaMatchingRangeObj { Id = p.Item1.ToString(), Name = p.Item2, }).ToList();

        return ApiResult.Success(result);
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestCargoRangeContents(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        var texts = await Manager.RequestCargoRangeContentsAsync(reqObj.Content.Value);

        var content = new MmaCardContentObj();
        // The manager returns a pair, with the first element being the source text and the second
        // the target text.
        content.Source = texts.Item1;
        content.Target = texts.Item2;

        return ApiResult.Success(content);
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestTcCard(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        // Follows the cargo list path, mapping records with the Tc converter instead.
        var records = await Manager.RefreshTcCardAndLoadAsync(reqObj.Content.Value, reqObj.Super);
        var outputs = records.Select(MmaTcCardObj.From).ToList();
        return ApiResult.Success(outputs);
    }

    [WebApiFunction]
    public async Task<ApiResult> RequestTcCardItem(ApiParams param)
    {
        var reqObj = param.BodyJson<MmaCardRequestObj>();
        var record = await Manager.RefreshTcCardItemAndLoadAsync(reqObj.Content.Value);
        return ApiResult.Success(MmaTcCardObj.From(record));
    }
}
