/*
 * Dispatches one vessel-page request to its handler by looking up the request's action name in a
 * table of handler methods. Handlers that answer at once are wrapped in Task.FromResult, so every
 * entry has the same asynchronous shape. The StartRetrievingData and StopExportProcess entries
 * ignore the request's parameters.
 */
using Jaldevo.App.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class VesselApiController
{
    /// <summary>
    /// Runs the request's action, named as the handler's method for it; an action that no method
    /// answers is refused.
    /// </summary>
    private Task<ApiResult> Execute(ApiParams p)
    {
        // The table is rebuilt on every call. Its keys come from nameof, so renaming a handler
        // changes the action name the page must send. The default string comparer makes matching
        // exact and case-sensitive.
        var actions = new Dictionary<string, Func<ApiParams, Task<ApiResult>>>
        {
            [nameof(StartRetrievingData)] = _ => Task.FromResult(StartRetrievingData()),
            [nameof(StopExportProcess)] = _ => Task.FromResult(StopExportProcess()),
            [nameof(LoadFolders)] = LoadFolders,
            [nameof(AddFolder)] = AddFolder,
            [nameof(RenameFolder)] = RenameFolder,
            [nameof(MoveFolder)] = MoveFolder,
            [nameof(DeleteFolder)] = DeleteFolder,
            [nameof(GetImportTypes)] = r => Task.FromResult(GetImportTypes(r)),
            [nameof(ImportVessels)] = ImportVessels,
            [nameof(GetImportActions)] = r => Task.FromResult(GetImportActions(r)),
            [nameof(OpenExportFolder)] = r => Task.FromResult(OpenExportFolder(r)),
            [nameof(ExportVessel)] = ExportVessel,
            [nameof(GetShareInfo)] = r => Task.FromResult(GetShareInfo(r)),
            [nameof(GetShareSettings)] = r => Task.FromResult(GetShareSettings(r)),
            [nameof(CreateShareLink)] = CreateShareLink,
            [nameof(GetSharedUsers)] = GetSharedUsers,
            [nameof(ReleaseSharedUser)] = ReleaseSharedUser,
            [nameof(RemoveVessels)] = RemoveVessels,
            [nameof(SearchVessels)] = SearchVessels,
            [nameof(AddVessel)] = AddVessel,
            [nameof(GetVessel)] = GetVessel,
            [nameof(GetCurrentUser)] = r => Task.FromResult(GetCurrentUser(r)),
            [nameof(UpdateVessel)] = UpdateVessel,
            [nameof(DeleteVessel)] = DeleteVessel,
            [nameof(ArchiveVessels)] = ArchiveVessels,
            [nameof(MoveVessel)] = MoveVessel,
            [nameof(MoveVessels)] = MoveVessels,
            [nameof(PrintVessel)] = r => Task.FromResult(PrintVessel(r)),
        };
        // A null action becomes the empty string, which no entry holds, so it is refused rather
        // than making TryGetValue throw. The exception is thrown here, synchronously, not returned
        // as a faulted task. For example, "LoadFolders" runs LoadFolders(p), while "loadfolders"
        // is refused.
        return actions.TryGetValue(p.Action ?? string.Empty, out var action)
            ? action(p)
            : throw new NotSupportedException($"The vessel page has no action '{p.Action}'.");
    }
}
