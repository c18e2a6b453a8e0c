/*
 * Folder and vessel operations for the vessel page. They are declared as static extension members
 * on the Vessel type and take a VesselManagerVM, whose Store holds the folders, vessels and
 * archived ids. Each read or change of that store happens under vm.StoreLock, and the methods that
 * change it call Store.Save. Folders form a tree through ParentId, and SubtreeIds collects a
 * folder together with everything under it, which the move, delete and search methods rely on.
 * Vessels that others shared are replaced by a background fetch that StartRetrievingData starts,
 * while the share calls go straight to the web client. ImportVessels reads the same CSV form that
 * ExportVessel writes.
 */
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.Types;
using LanvaNo.Types;
using LanvaNo.Types.Vessel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VesselData = Jaldevo.Types.Vessel;

namespace LanvaNo.ViewModel.Vessel
{
    /// <summary>
    /// The vessel page's jobs on a VesselManagerVM, called as the page's handler calls them
    /// (Vessel.AddFolder(vm, …)): folders, vessels, search, import and export, and the sharing
    /// through the server. Each change is saved to the store at once.
    /// </summary>
    public static class VesselOperations
    {
        /// <summary>
        /// ExportVessel writes this as the first line; ImportVessels skips the first line without
        /// comparing it to this text.
        /// </summary>
        private const string CsvHeader = "VesselName,Imo,Dwt,Built,TypeId";

        /// <summary>
        /// The static members in this block are called as if they were declared on the Vessel type
        /// itself, for example VesselData.AddFolder(vm, name, parentId).
        /// </summary>
        extension(VesselData)
        {
            /// <summary>Starts the retrieving of the vessels that others shared with this user.</summary>
            public static (LoadingStatus Status, bool HasWarning) StartRetrievingData(VesselManagerVM vm)
            {
                // While a fetch is running, another call starts nothing and reports Loading.
                if (vm.RetrievingStatus == LoadingStatus.Loading)
                    return (LoadingStatus.Loading, false);
                // Without a session there is no one to retrieve for; the page shows a warning.
                if (!VesselManagerVM.IsSignedIn)
                    return (vm.RetrievingStatus, true);

                // The status is set before the fetch starts, so a call made right after sees
                // Loading. The task is discarded because RetrieveSharedVessels catches its own
                // errors and sets the status back itself.
                vm.RetrievingStatus = LoadingStatus.Loading;
                _ = RetrieveSharedVessels(vm);
                return (LoadingStatus.Loading, false);
            }

            public static Task<List<Node<VesselFolder>>> LoadFolders(VesselManagerVM vm)
            {
                lock (vm.StoreLock)
                {
                    var folders = vm.Store.Folders;
                    // This recursive local function builds the tree from ParentId, and a null
                    // parent gives the roots. Siblings are sorted by name, ignoring case in the
                    // current culture. For example, folders A(1, root), B(2, under 1) and C(3,
                    // root) give [A{B}, C]. A folder whose ParentId matches no folder never
                    // appears.
                    List<Node<VesselFolder>> Children(int? parentId) => folders
                        .Where(f => f.ParentId == parentId)
                        .OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                        .Select(f => new Node<VesselFolder> { Data = f, Children = Children(f.Id) })
                        .ToList();
                    // The whole tree is built into lists inside the lock. It is returned as a
                    // completed task so callers can await it.
                    return Task.FromResult(Children(null));
                }
            }

            public static Task<VesselFolder> AddFolder(VesselManagerVM vm, string name, int? parentId)
            {
                lock (vm.StoreLock)
                {
                    // FindFolder is called only for its throw: an unknown parent raises
                    // KeyNotFoundException before anything is added.
                    if (parentId.HasValue)
                        FindFolder(vm, parentId.Value);
                    // The counter is increased before use, so from 0 the first id is 1. The
                    // counter only grows, so the ids of deleted folders are never handed out
                    // again.
                    var folder = new VesselFolder { Id = ++vm.Store.LastFolderId, Name = FolderName(name), ParentId = parentId };
                    vm.Store.Folders.Add(folder);
                    vm.Store.Save();
                    return Task.FromResult(folder);
                }
            }

            public static Task RenameFolder(VesselManagerVM vm, int folderId, string name)
            {
                lock (vm.StoreLock)
                {
                    FindFolder(vm, folderId).Name = FolderName(name);
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            /// <summary>Moves a folder under another; a folder can't go under itself or its own subfolders.</summary>
            public static Task MoveFolder(VesselManagerVM vm, int folderId, int parentId)
            {
                lock (vm.StoreLock)
                {
                    var folder = FindFolder(vm, folderId);
                    // SubtreeIds includes folderId itself, so a target that is the folder or one
                    // of its descendants is refused. For example, with B(2) under A(1), moving 1
                    // under 2 finds 2 in {1, 2} and throws. An unknown parentId throws from
                    // FindFolder.
                    if (SubtreeIds(vm, folderId).Contains(FindFolder(vm, parentId).Id))
                        throw new InvalidOperationException("A folder can't be moved into itself or its subfolders.");
                    folder.ParentId = parentId;
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            /// <summary>Deletes a folder with its subfolders and the vessels that they hold.</summary>
            public static Task DeleteFolder(VesselManagerVM vm, int folderId)
            {
                lock (vm.StoreLock)
                {
                    // An unknown id throws here, before anything is removed.
                    FindFolder(vm, folderId);
                    var ids = SubtreeIds(vm, folderId);
                    vm.Store.Folders.RemoveAll(f => ids.Contains(f.Id));
                    // Vessels at the root (null FolderId) are never inside a folder subtree, so
                    // they are kept.
                    vm.Store.Vessels.RemoveAll(v => v.FolderId.HasValue && ids.Contains(v.FolderId.Value));
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            /// <summary>
            /// One page of the vessels that match, in the order asked for, and the count of all
            /// that match. A folder takes in its subfolders; a page size under 1 gives all.
            /// </summary>
            public static Task<(List<VesselItem> Items, int TotalCount)> SearchVessels(VesselManagerVM vm, VesselSearchData data)
            {
                lock (vm.StoreLock)
                {
                    // The query stays lazy until ToList below, which still runs inside the lock.
                    // Archived vessels never match.
                    IEnumerable<VesselData> found = vm.Store.Vessels.Where(v => !vm.Store.ArchivedIds.Contains(v.Id));
                    if (data.FolderId.HasValue)
                    {
                        var ids = SubtreeIds(vm, data.FolderId.Value);
                        // When a folder is given, vessels at the root are left out.
                        found = found.Where(v => v.FolderId.HasValue && ids.Contains(v.FolderId.Value));
                    }
                    // Each filter narrows the result further, so all filters must match. A Name
                    // filter tests VesselName and any other type tests Imo, as a case-insensitive
                    // substring. A null field gives null, which is not == true, so that vessel
                    // drops out.
                    foreach (var filter in data.Filters)
                    {
                        found = found.Where(v => (filter.FilterType == VesselFilterType.Name ? v.VesselName : v.Imo)?
                            .Contains(filter.Value, StringComparison.CurrentCultureIgnoreCase) == true);
                    }
                    if (data.TypeId.HasValue)
                        found = found.Where(v => v.TypeId == data.TypeId);
                    if (data.MinDwt.HasValue)
                        found = found.Where(v => v.Dwt >= data.MinDwt);
                    if (data.MaxDwt.HasValue)
                        found = found.Where(v => v.Dwt <= data.MaxDwt);
                    if (data.BuiltYear.HasValue)
                        found = found.Where(v => v.Built == data.BuiltYear);

                    // The key is typed as object so that one comparer can order all fields. Any
                    // OrderField not listed orders by name.
                    Func<VesselData, object> key = data.OrderField switch
                    {
                        VesselOrderField.Imo => v => v.Imo,
                        VesselOrderField.Dwt => v => v.Dwt,
                        VesselOrderField.Built => v => v.Built,
                        _ => v => v.VesselName,
                    };
                    // Strings compare ignoring case in the current culture. Boxed numbers and
                    // nulls go to the default comparer, which puts null first.
                    var comparer = Comparer<object>.Create((a, b) => a is string x && b is string y
                        ? string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase)
                        : Comparer<object>.Default.Compare(a, b));
                    var ordered = (data.OrderDirection == OrderDirection.Descending
                        ? found.OrderByDescending(key, comparer)
                        : found.OrderBy(key, comparer)).ToList();

                    // With 25 matches, PageIndex 2 and PageSize 10, this skips 20 and takes 5. A
                    // negative index counts as 0, and a PageSize under 1 returns every match.
                    var page = data.PageSize < 1 ? ordered : ordered.Skip(Math.Max(data.PageIndex, 0) * data.PageSize).Take(data.PageSize);
                    // TotalCount is the number of all matches, not the length of the page.
                    return Task.FromResult((page.Select(VesselItem.From).ToList(), ordered.Count));
                }
            }

            /// <summary>Adds the vessel to the folder (the root when null) and gives it its id.</summary>
            public static Task AddVessel(VesselManagerVM vm, VesselData vessel, int? folderId)
            {
                // A null vessel also fails this check through ?. and throws ArgumentException.
                if (string.IsNullOrWhiteSpace(vessel?.VesselName))
                    throw new ArgumentException("A vessel needs a name.");
                lock (vm.StoreLock)
                {
                    // An unknown folder throws before the id counter moves.
                    if (folderId.HasValue)
                        FindFolder(vm, folderId.Value);
                    vessel.Id = ++vm.Store.LastVesselId;
                    vessel.FolderId = folderId;
                    vm.Store.Vessels.Add(vessel);
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            // This returns the stored vessel, or throws KeyNotFoundException for an unknown id.
            public static Task<VesselData> GetVessel(VesselManagerVM vm, int vesselId)
            {
                lock (vm.StoreLock)
                    return Task.FromResult(FindVessel(vm, vesselId));
            }

            /// <summary>
            /// The list's vessel that a tonnage card is about: the vessel of the card's id, else the
            /// one with the card's IMO number; null when there is none.
            /// </summary>
            public static Task<VesselData> FindCardVessel(VesselManagerVM vm, int? vesselId, string imoNumber)
            {
                lock (vm.StoreLock)
                {
                    // Archived vessels are left out, so a card never resolves to one of them.
                    var listed = vm.Store.Vessels.Where(v => !vm.Store.ArchivedIds.Contains(v.Id)).ToList();
                    // The id is tried first and the IMO number second. A null vesselId equals no
                    // int id, and an empty or null IMO never matches.
                    return Task.FromResult(listed.FirstOrDefault(v => v.Id == vesselId)
                        ?? (string.IsNullOrEmpty(imoNumber) ? null : listed.FirstOrDefault(v => v.Imo == imoNumber)));
                }
            }

            /// <summary>Replaces the stored vessel of the same id; it stays in its folder.</summary>
            public static Task UpdateVessel(VesselManagerVM vm, VesselData vessel)
            {
                if (string.IsNullOrWhiteSpace(vessel?.VesselName))
                    throw new ArgumentException("A vessel needs a name.");
                lock (vm.StoreLock)
                {
                    var stored = FindVessel(vm, vessel.Id);
                    // The caller's FolderId is ignored; the stored folder is kept.
                    vessel.FolderId = stored.FolderId;
                    // The vessel is replaced at the same index, so its position in the store's
                    // list stays the same.
                    vm.Store.Vessels[vm.Store.Vessels.IndexOf(stored)] = vessel;
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            // An unknown id throws here, unlike RemoveVessels, which ignores unknown ids.
            public static Task DeleteVessel(VesselManagerVM vm, int vesselId) => RemoveVessels(vm, new List<int> { FindVessel(vm, vesselId).Id });

            public static Task RemoveVessels(VesselManagerVM vm, List<int> vesselIds)
            {
                lock (vm.StoreLock)
                {
                    vm.Store.Vessels.RemoveAll(v => vesselIds.Contains(v.Id));
                    // The removed ids are also taken out of ArchivedIds, which SearchVessels and
                    // the other list queries check.
                    vm.Store.ArchivedIds.RemoveAll(vesselIds.Contains);
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            /// <summary>Takes the vessels out of the list; they stay in the store.</summary>
            public static Task ArchiveVessels(VesselManagerVM vm, List<int> vesselIds)
            {
                lock (vm.StoreLock)
                {
                    // An unknown id makes FindVessel throw. Ids that are already archived are not
                    // added again.
                    vm.Store.ArchivedIds.AddRange(vesselIds.Where(id => FindVessel(vm, id) != null && !vm.Store.ArchivedIds.Contains(id)));
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            public static Task MoveVessel(VesselManagerVM vm, int vesselId, int folderId) => MoveVessels(vm, new List<int> { vesselId }, folderId);

            public static Task MoveVessels(VesselManagerVM vm, List<int> vesselIds, int folderId)
            {
                lock (vm.StoreLock)
                {
                    // The target folder is checked first. An unknown vessel id then throws from
                    // FindVessel inside the loop.
                    FindFolder(vm, folderId);
                    foreach (var id in vesselIds)
                        FindVessel(vm, id).FolderId = folderId;
                    vm.Store.Save();
                }
                return Task.CompletedTask;
            }

            /// <summary>
            /// Reads the vessels of a CSV file (the header line, then VesselName,Imo,Dwt,Built,TypeId
            /// a row) into the folder. A row without a name or with a number that does not read is
            /// left out; a row whose IMO number is in the list already is handled by the action.
            /// A stop request ends the import at the next row.
            /// </summary>
            public static async Task<VesselImportResult> ImportVessels(VesselManagerVM vm, string filePath, string importType, VesselImportAction action, int? folderId)
            {
                // A null importType counts as Csv, and the type is compared ignoring case.
                if (!VesselImportOptions.GetImportTypes().Contains(importType ?? VesselImportOptions.Csv, StringComparer.OrdinalIgnoreCase))
                    throw new NotSupportedException($"Vessels can't be imported from '{importType}'.");
                // The VM's loading token is checked before each row, which is how the import can
                // be stopped.
                var stop = vm.Loading.Token;
                // The whole file is read at once. The first line is treated as the header, and
                // blank lines are ignored.
                var lines = await File.ReadAllLinesAsync(filePath);
                var result = new VesselImportResult();
                foreach (var line in lines.Skip(1).Where(l => l.Trim().Length > 0))
                {
                    if (stop.IsCancellationRequested)
                    {
                        // Rows added before the stop stay and are saved below.
                        result.State = VesselImportState.ClientTermindated;
                        break;
                    }
                    // ReadCsvRow returns null for a row it can't read.
                    var vessel = ReadCsvRow(line);
                    lock (vm.StoreLock)
                    {
                        // Duplicates are looked for only among this user's own vessels (SharedBy
                        // null), archived ones included. A row with an empty IMO number never
                        // counts as a duplicate.
                        var existing = vessel == null || string.IsNullOrEmpty(vessel.Imo) ? null
                            : vm.Store.Vessels.FirstOrDefault(v => v.SharedBy == null && v.Imo == vessel.Imo);
                        // && binds tighter than ||, so a row is skipped when it could not be read,
                        // or when it is a duplicate and the action is Skip.
                        if (vessel == null || existing != null && action == VesselImportAction.Skip)
                        {
                            result.SkippedDocuments++;
                        }
                        else if (existing != null && action == VesselImportAction.Overwrite)
                        {
                            // An overwrite keeps the existing id and folder, replaces the vessel
                            // in place and counts it as a revision.
                            vessel.Id = existing.Id;
                            vessel.FolderId = existing.FolderId;
                            vm.Store.Vessels[vm.Store.Vessels.IndexOf(existing)] = vessel;
                            result.RevisionsCount++;
                        }
                        else
                        {
                            // A row lands here when it has no duplicate, or when the action is
                            // neither Skip nor Overwrite; it is added as a new vessel in the given
                            // folder.
                            vessel.Id = ++vm.Store.LastVesselId;
                            vessel.FolderId = folderId;
                            vm.Store.Vessels.Add(vessel);
                            result.ImportedDocumentsCount++;
                        }
                    }
                }
                // The store is saved once after all rows, including after a stop.
                lock (vm.StoreLock)
                    vm.Store.Save();
                return result;
            }

            /// <summary>Writes the vessels to vessels.csv in the folder, in the import's form, and gives the file's path.</summary>
            public static async Task<string> ExportVessel(VesselManagerVM vm, List<int> vesselIds, string folderPath)
            {
                List<string> lines;
                lock (vm.StoreLock)
                {
                    // Numbers are written in the invariant culture so that the import reads them
                    // back the same way. A null TypeId becomes an empty cell, which the import
                    // reads back as null. An unknown id throws before any file is written.
                    lines = vesselIds.Select(id => FindVessel(vm, id)).Select(v => string.Join(",",
                        v.VesselName, v.Imo, v.Dwt.ToString(CultureInfo.InvariantCulture), v.Built.ToString(CultureInfo.InvariantCulture), v.TypeId?.ToString(CultureInfo.InvariantCulture))).ToList();
                }
                // CreateDirectory does nothing when the folder exists; WriteAllLinesAsync then
                // replaces any earlier vessels.csv.
                Directory.CreateDirectory(folderPath);
                var path = Path.Combine(folderPath, "vessels.csv");
                await File.WriteAllLinesAsync(path, lines.Prepend(CsvHeader));
                return path;
            }

            /// <summary>
            /// Shares this user's own vessels through the server for the given days (the settings'
            /// days when null) and gives the link that other users open to take them.
            /// </summary>
            public static async Task<string> CreateShareLink(VesselManagerVM vm, int? expirationTimeInDays)
            {
                List<VesselData> own;
                lock (vm.StoreLock)
                    own = vm.Store.Vessels.Where(v => v.SharedBy == null && !vm.Store.ArchivedIds.Contains(v.Id)).ToList();
                // When no day count is given, the share settings' ExpirationTimeInDays is used.
                var share = await WebClient.GetInstance().PostAsync<VesselShareInfo>("api/vessels/share",
                    new { vessels = own, expirationTimeInDays = expirationTimeInDays ?? vm.ShareSettings.ExpirationTimeInDays });
                // The link and its expiry are kept on the VM for the page.
                vm.ShareInfo.Link = share.Link;
                vm.ShareInfo.ExpiresAt = share.ExpiresAt;
                return share.Link;
            }

            /// <summary>The users who took this user's shared vessels, one entry a vessel.</summary>
            public static Task<List<SharedUser>> GetSharedUsers(VesselManagerVM vm)
                => WebClient.GetInstance().GetAsync<List<SharedUser>>("api/vessels/sharedusers");

            public static Task ReleaseSharedUser(VesselManagerVM vm, int vesselId, string userId)
                => WebClient.GetInstance().PostAsync<object>("api/vessels/release", new { vesselId, userId });
        }

        /// <summary>
        /// Replaces the vessels that others shared with the ones the server holds now for this user.
        /// </summary>
        private static async Task RetrieveSharedVessels(VesselManagerVM vm)
        {
            // The token is checked only after the request returns. A stop then leaves the store
            // unchanged and sets the status back to None.
            var stop = vm.Loading.Token;
            try
            {
                var shared = await WebClient.GetInstance().GetAsync<List<VesselData>>("api/vessels/shared");
                if (stop.IsCancellationRequested)
                {
                    vm.RetrievingStatus = LoadingStatus.None;
                    return;
                }
                lock (vm.StoreLock)
                {
                    // All vessels shared by others are replaced by the server's list. The new ones
                    // get fresh ids and sit at the root, so their ids change on each retrieval.
                    vm.Store.Vessels.RemoveAll(v => v.SharedBy != null);
                    foreach (var vessel in shared)
                    {
                        vessel.Id = ++vm.Store.LastVesselId;
                        vessel.FolderId = null;
                        vm.Store.Vessels.Add(vessel);
                    }
                    vm.Store.Save();
                }
                vm.RetrievingStatus = LoadingStatus.Loaded;
            }
            catch (Exception ex)
            {
                // The failure is only traced. Resetting the status lets StartRetrievingData start
                // a new fetch.
                System.Diagnostics.Trace.TraceWarning("Retrieving the shared vessels failed: " + ex.Message);
                vm.RetrievingStatus = LoadingStatus.None;
            }
        }

        private static VesselData ReadCsvRow(string line)
        {
            // Split always returns at least one cell, so cells[0] exists. Missing later columns
            // come back as null from ElementAtOrDefault.
            var cells = line.Split(',').Select(c => c.Trim()).ToArray();
            var vessel = new VesselData { VesselName = cells[0], Imo = cells.ElementAtOrDefault(1) };
            // A row fails when its name is empty or when a cell that is not empty is not a number.
            if (vessel.VesselName.Length == 0
                || !TryNumber(cells.ElementAtOrDefault(2), double.TryParse, out double dwt)
                || !TryNumber(cells.ElementAtOrDefault(3), int.TryParse, out int built)
                || !TryNumber(cells.ElementAtOrDefault(4), int.TryParse, out int typeId))
                return null;
            vessel.Dwt = dwt;
            vessel.Built = built;
            // An empty TypeId cell gives null, while an empty Dwt or Built gives 0. For example,
            // "Alpha,,,," reads as Imo "", Dwt 0, Built 0 and TypeId null.
            vessel.TypeId = string.IsNullOrEmpty(cells.ElementAtOrDefault(4)) ? null : typeId;
            return vessel;
        }

        /// <summary>
        /// The delegate's shape fits the TryParse overloads that take a style and a provider, so
        /// double.TryParse and int.TryParse can be passed as method groups.
        /// </summary>
        private delegate bool Parser<T>(string text, NumberStyles style, IFormatProvider provider, out T value);

        /// <summary>An empty cell reads as 0; other text must be a number.</summary>
        private static bool TryNumber<T>(string text, Parser<T> parse, out T value)
        {
            value = default;
            // Parsing uses the invariant culture, so a decimal point reads the same on every
            // machine.
            return string.IsNullOrEmpty(text) || parse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The name is trimmed, and a blank name throws before any store change.
        /// </summary>
        private static string FolderName(string name)
            => string.IsNullOrWhiteSpace(name) ? throw new ArgumentException("A folder needs a name.") : name.Trim();

        /// <summary>
        /// The exception's message names the missing id.
        /// </summary>
        private static VesselFolder FindFolder(VesselManagerVM vm, int folderId)
            => vm.Store.Folders.FirstOrDefault(f => f.Id == folderId) ?? throw new KeyNotFoundException($"There is no vessel folder {folderId}.");

        private static VesselData FindVessel(VesselManagerVM vm, int vesselId)
            => vm.Store.Vessels.FirstOrDefault(v => v.Id == vesselId) ?? throw new KeyNotFoundException($"There is no vessel {vesselId}.");

        /// <summary>The folder's id and the ids of all folders under it.</summary>
        private static HashSet<int> SubtreeIds(VesselManagerVM vm, int folderId)
        {
            // The loop repeats passes over all folders, adding the children of any id already in
            // the set, until a pass adds nothing. ToList makes every Add run before Contains(true)
            // is checked. For example, with B(2) under 1 and C(3) under 2, the first pass adds 2,
            // and also adds 3 if C comes after B in the list. The next pass adds nothing, and {1,
            // 2, 3} is returned.
            var ids = new HashSet<int> { folderId };
            for (var added = true; added;)
                added = vm.Store.Folders.Where(f => f.ParentId.HasValue && ids.Contains(f.ParentId.Value)).Select(f => ids.Add(f.Id)).ToList().Contains(true);
            return ids;
        }
    }

    /// <summary>The file types and duplicate actions that the import page offers.</summary>
    public static class VesselImportOptions
    {
        /// <summary>
        /// Besides being the only import type, this constant is the type ImportVessels uses when
        /// none is given.
        /// </summary>
        public const string Csv = "Csv";

        public static List<string> GetImportTypes() => new List<string> { Csv };

        /// <summary>
        /// The import page's actions are the names of the VesselImportAction values.
        /// </summary>
        public static List<string> GetImportActions() => Enum.GetNames<VesselImportAction>().ToList();
    }
}
