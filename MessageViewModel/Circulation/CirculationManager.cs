/*
 * Keeps the circulation folder tree and the circulations in one JSON document that the constructor
 * reads whole and Save writes whole after every change. Drafts live apart in a LiteDB file that
 * each draft method opens and closes again. Folders and circulations draw their ids from the
 * single NextId counter, so a folder id and a circulation id never coincide. DeleteFolder is the
 * one method that touches both stores, removing a whole subtree with everything filed under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanvaNo.Core;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.LiteDB;
using LiteDB;
using Newtonsoft.Json;

namespace LanvaNo.ViewModel.Bridge
{
    /// <summary>
    /// The circulation store: the folder tree and the circulations in "circulation.json", the
    /// drafts in the LiteDB file "circulation-drafts.db", both in the profile's folder. Each change
    /// is written at once.
    /// </summary>
    public class CirculationManager
    {
        private const string FileName = "circulation.json";
        private const string DraftFileName = "circulation-drafts.db";

        private readonly string folder;
        private readonly Data data;

        public CirculationManager() : this(UserProfile.Active.Folder)
        {
        }

        public CirculationManager(string folder)
        {
            this.folder = folder;
            var path = Path.Combine(folder, FileName);
            // With no file yet, a fresh Data starts at NextId 1; nothing reaches disk until the
            // first Save.
            data = File.Exists(path) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(path)) : new Data();
            // A new store holds the base folder, the root of the tree.
            if (data.Folders.Count == 0)
                data.Folders.Add(new CirculationFolder { id = data.NextId++, name = "Circulations" });
        }

        public IReadOnlyList<CirculationFolder> Folders => data.Folders;

        public CirculationFolder CreateFolder(int parentId, string name)
        {
            // The parent id is stored as given; nothing checks that such a folder exists.
            var created = new CirculationFolder { id = data.NextId++, name = name, parentId = parentId };
            data.Folders.Add(created);
            Save();
            return created;
        }

        public void RenameFolder(int id, string name)
        {
            // First throws InvalidOperationException for an unknown id, before Save, so the file
            // is left unchanged.
            data.Folders.First(f => f.id == id).name = name;
            Save();
        }

        public void MoveFolder(int id, int parentId)
        {
            // An unknown id throws here as in RenameFolder, and nothing is written.
            data.Folders.First(f => f.id == id).parentId = parentId;
            Save();
        }

        /// <summary>Deletes the folder with its sub-folders, their circulations and drafts.</summary>
        public void DeleteFolder(int id)
        {
            // Collects the subtree by passes until a pass adds nothing new: with folder 2 under 1
            // and 3 under 2, deleting 1 gives {1,2} after the first pass, {1,2,3} after the
            // second, and the third pass adds nothing and stops.
            var ids = new HashSet<int> { id };
            for (int count = 0; count != ids.Count;)
            {
                count = ids.Count;
                // ToList materializes the matches before the set grows, so a pass only follows
                // parents known at its start.
                foreach (var f in data.Folders.Where(f => f.parentId.HasValue && ids.Contains(f.parentId.Value)).ToList())
                    ids.Add(f.id);
            }
            data.Folders.RemoveAll(f => ids.Contains(f.id));
            data.Circulations.RemoveAll(c => ids.Contains(c.FolderId));
            using (var db = OpenDrafts())
                db.GetCollection<CirculationDraftMessage>().DeleteMany(d => ids.Contains(d.FolderId));
            Save();
        }

        /// <summary>
        /// Newest first by Created.
        /// </summary>
        public List<Types.Circulation.Circulation> GetCirculations(int folderId) =>
            data.Circulations.Where(c => c.FolderId == folderId).OrderByDescending(c => c.Created).ToList();

        /// <summary>Keeps a circulation: a new one (Id 0) gets its id, a kept one is written again.</summary>
        public void SaveCirculation(Types.Circulation.Circulation circulation)
        {
            // For a nonzero Id only Save runs, so the change reaches the file only if this object
            // is the instance held in the list.
            if (circulation.Id == 0)
            {
                circulation.Id = data.NextId++;
                data.Circulations.Add(circulation);
            }
            Save();
        }

        /// <summary>Takes the project off every circulation linked to it.</summary>
        public void UnlinkProject(string projectId)
        {
            foreach (var circulation in data.Circulations.Where(c => c.ProjectId == projectId))
                circulation.ProjectId = circulation.ProjectName = null;
            Save();
        }

        public void DeleteCirculations(IEnumerable<int> ids)
        {
            // Duplicate ids collapse, and ids that match no circulation are ignored.
            var set = ids.ToHashSet();
            data.Circulations.RemoveAll(c => set.Contains(c.Id));
            Save();
        }

        public List<CirculationDraftMessage> GetDrafts(int folderId)
        {
            // The database is opened per call and disposed when the method returns.
            using var db = OpenDrafts();
            return db.GetCollection<CirculationDraftMessage>().Find(d => d.FolderId == folderId).OrderByDescending(d => d.Saved).ToList();
        }

        /// <summary>Keeps a draft: a new one (Id 0) gets its id, a kept one is replaced.</summary>
        public void SaveDraft(CirculationDraftMessage draft)
        {
            using var db = OpenDrafts();
            db.GetCollection<CirculationDraftMessage>().Upsert(draft);
        }

        public void DeleteDraft(int id)
        {
            using var db = OpenDrafts();
            db.GetCollection<CirculationDraftMessage>().Delete(id);
        }

        public void Save()
        {
            Directory.CreateDirectory(folder);
            // The whole store is rewritten, indented, on every change.
            File.WriteAllText(Path.Combine(folder, FileName), JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        private LiteDatabase OpenDrafts()
        {
            Directory.CreateDirectory(folder);
            // Shared mode lets LiteDB open the file for this call only, guarded so other openers
            // can use it too.
            return new LiteDatabase(new ConnectionString { Filename = Path.Combine(folder, DraftFileName), Connection = ConnectionType.Shared });
        }

        private class Data
        {
            /// <summary>
            /// Ids start at 1 so that 0 stays free as the mark of a new circulation in
            /// SaveCirculation.
            /// </summary>
            public int NextId { get; set; } = 1;
            public List<CirculationFolder> Folders { get; set; } = new List<CirculationFolder>();
            public List<Types.Circulation.Circulation> Circulations { get; set; } = new List<Types.Circulation.Circulation>();
        }
    }
}
