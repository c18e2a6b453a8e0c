using Jaldevo.App.Web;
using LanvaNo.Types.Area;
using LanvaNo.Web.Apps.Area;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>The regions that the user draws on the area page's map.</summary>
public partial class AreaApiHandler
{
    /// <summary>Saves one region: a new one without an id. Answers with the region as an area item.</summary>
    private Task<ApiResult> UpdateAreaItem(ApiParams req)
    {
        var request = req.To<UserRegionSaveRequestObj>();
        var region = AreaManagerVM.SaveUserRegion(request.Id, request.Name, request.Polygon);
        return Task.FromResult(AreaItemObj.From(new AreaItem { Type = AreaType.UserRegion, Id = region.Id, Name = region.Name }).ToApiResult());
    }

    private Task<ApiResult> GetAreaItem(ApiParams req)
    {
        var request = req.To<UserRegionRequestObj>();
        var region = AreaManagerVM.GetUserRegion(request.Id.Value);
        return Task.FromResult(new UserRegionSaveRequestObj { Id = region.Id, Name = region.Name, Polygon = region.Polygon }.ToApiResult());
    }

    /// <summary>Replaces the user's regions by the list that the page sends ({command, "Items": [...]}).</summary>
    private Task<ApiResult> SetAreaItems(ApiParams req)
    {
        var regions = req.To<UserRegionsRequestObj>().Items;
        AreaManagerVM.SetUserRegions(regions.Select(r => new AreaRegion { Id = r.Id ?? 0, Name = r.Name, Polygon = r.Polygon }).ToList());
        return Task.FromResult(ApiResult.Success());
    }
}
