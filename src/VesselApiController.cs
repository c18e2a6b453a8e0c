/*
 * Exposes vessel-management operations (loading status, folders, import/export, sharing, search,
 * CRUD, printing, and file/folder pickers) as handlers that each turn an ApiParams request into an
 * ApiResult. Most handlers follow one path: deserialize a request object from p with ReadJson,
 * pass its fields together with the VesselManagerVM service to a static Vessel operation, then
 * wrap the outcome with ApiResult.FromResult or return ApiResult.Success. Run is the entry point
 * and hands the request to Execute on the WPF dispatcher thread, but only after
 * DataAccessibilityChecker reports that data is available. The static picker helpers also marshal
 * onto the dispatcher because they show WinForms dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Vessel;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Vessel;
using LanvaNo.Web.Apps.Vessel;
using Jaldevo.Types;

public partial class VesselApiController
{
    /// <summary>
    /// Resolved through GetService on every access rather than stored in a field, so each handler
    /// looks the service up again each time it uses it.
    /// </summary>
    private VesselManagerVM VesselManagerVm => MessagesExtension.GetService<VesselManagerVM>();

    /// <summary>
    /// Dispatcher.Invoke blocks the caller until the lambda returns; the Task that Execute returns
    /// is handed back to the caller as is. If no data is available, an exception is thrown inside
    /// the dispatcher call and surfaces to the caller of Run.
    /// </summary>
    public Task<ApiResult> Run(ApiParams p)
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            if (!DataAccessibilityChecker.HasData())
            {
                throw new Exception();
            }
            return Execute(p);
        }, DispatcherPriority.Render);
    }

    private ApiResult StartRetrievingData()
    {
        (LoadingStatus Status, bool HasWarning) startRetrievingData = Vessel.StartRetrievingData(VesselManagerVm); // Yangi ma'lumotlarni yuklashni yo'lga qo'yish.
        // Status carries the enum member name and StatusCode its underlying integer, so a client
        // can use either form of the same loading state.
        VesselLoadingStatusObj resultObj = new VesselLoadingStatusObj();
        resultObj.Status = startRetrievingData.Item1.ToString();
        resultObj.StatusCode = (int)startRetrievingData.Item1;
        resultObj.HasWarning = startRetrievingData.HasWarning;
        return ApiResult.FromResult(resultObj);
    }

    private ApiResult StopExportProcess()
    {
        MessageHandler.StopLoadingProcess(VesselManagerVm); // Yuklab olishni to'xtatish.
        return ApiResult.Success();
    }

    private async Task<ApiResult> LoadFolders(ApiParams p)
    {
        // Each folder node is projected through VesselFolderNodeObj.From and materialized with
        // ToList before being wrapped in the result.
        List<Node<VesselFolder>> folders = await Vessel.LoadFolders(VesselManagerVm);

        return ApiResult.FromResult(folders.Select(VesselFolderNodeObj.From).ToList());
    }

    private async Task<ApiResult> AddFolder(ApiParams p)
    {
        var request = p.ReadJson<FolderRequestObj>();
        VesselFolder folder = await Vessel.AddFolder(VesselManagerVm, request.Name, request.ParentId);
        return ApiResult.FromResult(folder);
    }

    private async Task<ApiResult> RenameFolder(ApiParams p)
    {
        var request = p.ReadJson<FolderRequestObj>();
        // TreeId must be present in the request; Nullable.Value throws InvalidOperationException
        // when it is null, and the same holds for every other .Value read in these handlers.
        await Vessel.RenameFolder(VesselManagerVm, request.TreeId.Value, request.Name);
        return ApiResult.Success();
    }

    private async Task<ApiResult> MoveFolder(ApiParams p)
    {
        var request = p.ReadJson<FolderRequestObj>();
        // Both the moved folder's TreeId and the target ParentId are required here, unlike
        // AddFolder, which passes ParentId through as a nullable.
        await Vessel.MoveFolder(VesselManagerVm, request.TreeId.Value, request.ParentId.Value);
        return ApiResult.Success();
    }

    private async Task<ApiResult> DeleteFolder(ApiParams p)
    {
        var request = p.ReadJson<FolderRequestObj>();
        await Vessel.DeleteFolder(VesselManagerVm, request.TreeId.Value);
        return ApiResult.Success();
    }

    private ApiResult GetImportTypes(ApiParams p)
    {
        return ApiResult.FromResult(VesselImportOptions.GetImportTypes());
    }

    private async Task<ApiResult> ImportVessels(ApiParams p)
    {
        ImportRequestObj request = p.ReadJson<ImportRequestObj>();
        // The action name is matched case-insensitively, and Enum.Parse also accepts a numeric
        // string; a name that matches no member throws ArgumentException before any import starts.
        VesselImportAction importAction = (VesselImportAction)Enum.Parse(typeof(VesselImportAction), request.ImportAction, true);
        VesselImportResult value = await Vessel.ImportVessels(VesselManagerVm, request.FilePath, request.ImportType, importAction, request.FolderId);

        string message = null;
        // Only these three states set a message; any other state leaves ErrorMessage null while
        // the counts are still copied into the result.
        switch (value.State)
        {
            case VesselImportState.Success:
                message = StringResourceLoader.GetString(23138);
                break;
            case VesselImportState.ClientTermindated:
                message = StringResourceLoader.GetString(23044);
                break;
            case VesselImportState.ServerTerminated:
                message = StringResourceLoader.GetString(23051);
                break;
        }

        ImportResultObj importResultObj = new ImportResultObj();
        importResultObj.ErrorMessage = message;
        importResultObj.ImportedDocumentsCount = value.ImportedDocumentsCount;
        importResultObj.RevisionsCount = value.RevisionsCount;
        importResultObj.SkippedDocuments = value.SkippedDocuments;

        return ApiResult.FromResult(importResultObj);
    }

    private ApiResult GetImportActions(ApiParams p)
    {
        return ApiResult.FromResult(VesselImportOptions.GetImportActions());
    }

    private ApiResult OpenExportFolder(ApiParams p)
    {
        ExportRequestObj request = p.ReadJson<ExportRequestObj>();
        // A blank or non-existent path is not treated as an error: the handler reports success
        // without opening anything.
        if (string.IsNullOrEmpty(request.FolderPath) || !Directory.Exists(request.FolderPath))
        {
            return ApiResult.Success();
        }
        // GetFullPath turns a relative path into an absolute one, resolved against the process's
        // current directory, before it is passed to ProcessStarter.
        string folderPath = Path.GetFullPath(request.FolderPath);
        ProcessStarter.Start(StringResourceLoader.GetString(22834), folderPath, true);
        return ApiResult.Success();
    }

    private async Task<ApiResult> ExportVessel(ApiParams p)
    {
        ExportRequestObj request = p.ReadJson<ExportRequestObj>();
        // The string that the export returns is passed to the client unchanged.
        string result = await Vessel.ExportVessel(VesselManagerVm, request.ExportIds, request.FolderPath);
        return ApiResult.FromResult(result);
    }

    private ApiResult GetShareInfo(ApiParams p)
    {
        // ShareInfo and ShareSettings are both converted with the same ShareInfoObj.From mapping.
        return ApiResult.FromResult(ShareInfoObj.From(VesselManagerVm.ShareInfo));
    }

    private ApiResult GetShareSettings(ApiParams p)
    {
        return ApiResult.FromResult(ShareInfoObj.From(VesselManagerVm.ShareSettings));
    }

    private async Task<ApiResult> CreateShareLink(ApiParams p)
    {
        ShareLinkRequestObj request = p.ReadJson<ShareLinkRequestObj>();
        string shareLink = await Vessel.CreateShareLink(VesselManagerVm, request.ExpirationTimeInDays);
        return ApiResult.FromResult(shareLink);
    }

    private async Task<ApiResult> GetSharedUsers(ApiParams p)
    {
        List<SharedUser> sharedUsers = await Vessel.GetSharedUsers(VesselManagerVm);
        return ApiResult.FromResult(sharedUsers);
    }

    private async Task<ApiResult> ReleaseSharedUser(ApiParams p)
    {
        SharedUserReleaseRequestObj request = p.ReadJson<SharedUserReleaseRequestObj>();
        await Vessel.ReleaseSharedUser(VesselManagerVm, request.VesselId, request.UserId);
        return ApiResult.Success();
    }

    private async Task<ApiResult> RemoveVessels(ApiParams p)
    {
        // The body is read as a bare JSON array of integers rather than a wrapper object.
        List<int> vesselIds = p.ReadJson<List<int>>();
        await Vessel.RemoveVessels(VesselManagerVm, vesselIds);
        return ApiResult.Success();
    }

    private async Task<ApiResult> SearchVessels(ApiParams p)
    {
        // Calls the local function declared below, which reads the request body and builds the
        // criteria before the search runs.
        VesselSearchData searchData = BuildSearchData();
        (List<VesselItem> Items, int TotalCount) result = await Vessel.SearchVessels(VesselManagerVm, searchData);

        ItemsResultObj itemsResultObj = new ItemsResultObj();
        itemsResultObj.Items = result.Items;
        itemsResultObj.TotalCount = result.TotalCount;
        return ApiResult.FromResult(itemsResultObj);

        VesselSearchData BuildSearchData()
        {
            // Only fields that the request actually supplies are copied; absent ones keep whatever
            // defaults VesselSearchData gives them, so an empty request searches with no filters.
            VesselSearchRequestObj request = p.ReadJson<VesselSearchRequestObj>();
            VesselSearchData data = new VesselSearchData();

            if (request.FolderId.HasValue)
            {
                data.FolderId = request.FolderId.Value;
            }

            // Name and Imo become entries in the Filters list instead of dedicated properties, so
            // a request carrying both adds two filters.
            if (request.Name != null)
            {
                data.Filters.Add(new VesselFilter
                {
                    FilterType = VesselFilterType.Name,
                    Value = request.Name
                });
            }

            if (request.Imo != null)
            {
                data.Filters.Add(new VesselFilter
                {
                    FilterType = VesselFilterType.Imo,
                    Value = request.Imo
                });
            }

            if (request.TypeId.HasValue)
            {
                data.TypeId = request.TypeId.Value;
            }

            if (request.MinDwt.HasValue)
            {
                data.MinDwt = request.MinDwt.Value;
            }

            if (request.MaxDwt.HasValue)
            {
                data.MaxDwt = request.MaxDwt.Value;
            }

            if (request.BuiltYear.HasValue)
            {
                data.BuiltYear = request.BuiltYear.Value;
            }

            // Ordering is applied only when OrderBy parses as a VesselOrderField,
            // case-insensitively; a null or unknown value leaves both the order field and the
            // direction unset.
            if (Enum.TryParse(request.OrderBy, true, out VesselOrderField orderField))
            {
                data.OrderField = orderField;
                // string.Equals here is ordinal and case-sensitive, so any value other than an
                // exact match of the resource string, including null, gives Ascending.
                data.OrderDirection = string.Equals(request.OrderDirection, StringResourceLoader.GetString(24522))
                    ? OrderDirection.Descending
                    : OrderDirection.Ascending;
            }

            // Paging values are always copied, even when the request omits them and they hold
            // their defaults.
            data.PageIndex = request.PageIndex;
            data.PageSize = request.PageSize;
            return data;
        }
    }

    private async Task<ApiResult> AddVessel(ApiParams p)
    {
        NewVesselObj request = p.ReadJson<NewVesselObj>();
        await Vessel.AddVessel(VesselManagerVm, request.Vessel, request.FolderId);
        // The response echoes the request's Vessel instance, not a value returned by the add call.
        return ApiResult.FromResult(request.Vessel);
    }

    private async Task<ApiResult> GetVessel(ApiParams p)
    {
        VesselRequestObj request = p.ReadJson<VesselRequestObj>();
        Vessel vessel = await Vessel.GetVessel(VesselManagerVm, request.VesselId.Value);
        return ApiResult.FromResult(vessel);
    }

    private ApiResult GetCurrentUser(ApiParams p)
    {
        return ApiResult.FromResult(UserSession.GetCurrentUser());
    }

    private async Task<ApiResult> UpdateVessel(ApiParams p)
    {
        // The request body is deserialized directly as a Vessel, and the same object is returned
        // after the update.
        Vessel vessel = p.ReadJson<Vessel>();
        await Vessel.UpdateVessel(VesselManagerVm, vessel);
        return ApiResult.FromResult(vessel);
    }

    private async Task<ApiResult> DeleteVessel(ApiParams p)
    {
        VesselRequestObj request = p.ReadJson<VesselRequestObj>();
        await Vessel.DeleteVessel(VesselManagerVm, request.VesselId.Value);
        return ApiResult.Success();
    }

    private async Task<ApiResult> ArchiveVessels(ApiParams p)
    {
        VesselRequestObj request = p.ReadJson<VesselRequestObj>();
        // Uses the plural VesselIds list, whereas DeleteVessel and MoveVessel read the single
        // VesselId.
        await Vessel.ArchiveVessels(VesselManagerVm, request.VesselIds);
        return ApiResult.Success();
    }

    private async Task<ApiResult> MoveVessel(ApiParams p)
    {
        VesselRequestObj request = p.ReadJson<VesselRequestObj>();
        await Vessel.MoveVessel(VesselManagerVm, request.VesselId.Value, request.ParentFolderId.Value);
        return ApiResult.Success();
    }

    private async Task<ApiResult> MoveVessels(ApiParams p)
    {
        VesselRequestObj request = p.ReadJson<VesselRequestObj>();
        await Vessel.MoveVessels(VesselManagerVm, request.VesselIds, request.ParentFolderId.Value);
        return ApiResult.Success();
    }

    private ApiResult PrintVessel(ApiParams p)
    {
        WindowRequestObj request = p.ReadJson<WindowRequestObj>();
        // A WindowName that matches the resource string prints the vessel with the given VesselId,
        // which must then be present; any other name, including null, only triggers a Refresh.
        if (string.Equals(request.WindowName, StringResourceLoader.GetString(24099)))
        {
            int vesselId = request.VesselId.Value;
            // The id is copied into a local before the lambda so that the closure captures a plain
            // int rather than the request object.
            Application.Current.Dispatcher.Invoke(() => VesselPrinter.Print(vesselId));
        }
        else
        {
            Application.Current.Dispatcher.Invoke(() => VesselPrinter.Refresh());
        }
        return ApiResult.Success();
    }

    /// <summary>
    /// Returns the chosen file paths, or null when the dialog is cancelled or returns no files; it
    /// never returns an empty array.
    /// </summary>
    internal static string[] SelectFilePaths()
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            string[] openFileDialog = null;
            // The WinForms dialog is created and shown inside the dispatcher lambda so that it
            // runs on the UI thread.
            System.Windows.Forms.OpenFileDialog CommonOpenFileDialog = new System.Windows.Forms.OpenFileDialog();

            CommonOpenFileDialog.InitialDirectory = FolderHelper.GetDocumentsFolder(true);
            // Multiselect lets one pick return several paths through FileNames.
            CommonOpenFileDialog.Multiselect = true;
            CommonOpenFileDialog.Title = StringResourceLoader.GetString(21557);
            CommonOpenFileDialog.DefaultExt = StringResourceLoader.GetString(21612);
            CommonOpenFileDialog.Filter = GlobalizationService.Dictionary(96286);
            if (CommonOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (CommonOpenFileDialog.FileNames.Any())
                {
                    openFileDialog = CommonOpenFileDialog.FileNames;
                }
            }
            return openFileDialog;
        }, DispatcherPriority.Render);
    }

    internal static string SelectFolderPath()
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            // The default folder under Documents is created first so that SelectedPath points at
            // an existing directory when the browser opens.
            string defaultFolderPath = Path.Combine(FolderHelper.GetDocumentsFolder(true), StringResourceLoader.GetString(23556));
            if (!Directory.Exists(defaultFolderPath))
            {
                Directory.CreateDirectory(defaultFolderPath);
            }

            System.Windows.Forms.FolderBrowserDialog CommonFolderBrowser = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = defaultFolderPath
            };

            // The main window is passed as the owner, so the dialog is modal to it.
            if (CommonFolderBrowser.ShowDialog(Application.Current.MainWindow.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
            {
                // An OK result with an empty selection is treated the same as a cancel and returns
                // null.
                if (!string.IsNullOrEmpty(CommonFolderBrowser.SelectedPath))
                {
                    return CommonFolderBrowser.SelectedPath;
                }
            }
            return null;
        }, DispatcherPriority.Render);
    }
}
