using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Area;
using LanvaNo.Web.Apps.Area;

public partial class AreaApiHandler
{
    public const string ApiSource = "Area";

    /// <summary>
    /// Maps the regions, countries and search items from the view model into AreaItemObj entries,
    /// each into its own list on one result object, keeping the view model's order.
    /// </summary>
    private async Task<ApiResult> GetInitialData(ApiParams req)
    {
        var vm = await AreaManagerVM.GetInitialData();

        var result = new InitialDataResultObj();
        result.Regions.AddRange(vm.Regions.Select(AreaItemObj.From));
        result.Countries.AddRange(vm.Countries.Select(AreaItemObj.From));
        result.SearchItems.AddRange(vm.SearchItems.Select(AreaItemObj.From));

        return result.ToApiResult();
    }

    private async Task<ApiResult> GetSubPorts(ApiParams req)
    {
        // The request is copied into a new ApiParams and read as an AreaItemObj, then converted
        // back to the view model's area item type for the lookup.
        var port = new ApiParams(req).To<AreaItemObj>();

        var vm = await AreaManagerVM.GetSubPorts(port.ToAreaItem());

        var ports = vm.Select(AreaItemObj.From).ToList();
        var result = new SubPortsResultObj();
        result.Items = ports;

        return result.ToApiResult();
    }

    private async Task<ApiResult> GetDetailMapInfo(ApiParams req)
    {
        var port = new ApiParams(req).To<AreaItemObj>();

        var vm = await AreaManagerVM.GetDetailMapInfo(port.ToAreaItem());

        // The map fields are copied one to one from the view model's answer.
        var result = new AreaMapInfoResultObj();
        result.Center = vm.Center;
        result.MaxZoom = vm.MaxZoom;
        result.IsWorldWide = vm.IsWorldWide;
        result.Polygon = vm.Polygon;

        return result.ToApiResult();
    }

    /// <summary>
    /// This is the only handler with no await, because it reads the view model's current Ports
    /// collection synchronously.
    /// </summary>
    private ApiResult GetPorts(ApiParams req)
    {
        var ports = AreaManagerVM.Ports.Select(PortObj.From).ToList();
        var result = new PortsResultObj();
        result.Ports = ports;
        return result.ToApiResult();
    }

    /// <summary>
    /// The view model is fetched from the locator on every access rather than cached.
    /// </summary>
    private AreaManagerVM AreaManagerVM => ViewModelLocator.Instance.AreaManagerVM;

    /// <summary>
    /// Passes only when the request parameter keyed by one resource string exactly equals another
    /// resource string.
    /// </summary>
    public bool IsAuthorized(ApiParams req) =>
        req.Params[StringResourceLoader.GetString(12882)] == StringResourceLoader.GetString(12870);

    public Task<ApiResult> Run(ApiParams req)
    {
        // Invoke runs the lambda on the UI thread and hands back the Task that RunInternal starts,
        // so the sign-in check and each handler's code up to its first await run there; a
        // signed-out caller gets UnauthorizedAccessException thrown directly from Run, not a
        // faulted task.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            if (!ViewModelLocator.Instance.Account.IsSignedIn)
                throw new UnauthorizedAccessException();

            return RunInternal(req);
        }, DispatcherPriority.Normal);
    }

    private async Task<ApiResult> RunInternal(ApiParams req)
    {
        // The command's key is itself a resource string; the checks below run in order and the
        // first match handles the request.
        var command = req.Params[StringResourceLoader.GetString(12853)];

        if (command == StringResourceLoader.GetString(12841))
            return await GetInitialData(req);
        if (command == StringResourceLoader.GetString(13297))
            return await GetSubPorts(req);
        if (command == StringResourceLoader.GetString(12802))
            return await GetDetailMapInfo(req);
        if (command == StringResourceLoader.GetString(13309))
            return GetPorts(req);
        if (command == StringResourceLoader.GetString(13286))
            return await UpdateAreaItem(req);
        if (command == StringResourceLoader.GetString(13268))
            return await GetAreaItem(req);
        if (command == StringResourceLoader.GetString(13231))
            return await SetAreaItems(req);

        // Any command that matches none of the seven names ends here.
        throw new NotSupportedException();
    }
}
