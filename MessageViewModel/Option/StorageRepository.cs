using LanvaNo.Core;
using LanvaNo.Types.Option;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading.Tasks;

namespace LanvaNo.Repository.Storage
{
    /// <summary>
    /// The storage page's compaction of the areas' local stores in the profile's folder: each JSON
    /// store is written again without its indentation, the circulation drafts' LiteDB file is
    /// rebuilt. The address book is kept by the server and has no local store.
    /// </summary>
    public class StorageRepository
    {
        public Task Compact(NdbType kind) => Task.Run(() =>
        {
            var folder = UserProfile.Active.Folder;
            switch (kind)
            {
                case NdbType.Project: CompactJson(Path.Combine(folder, "projects.json")); break;
                case NdbType.Circulation:
                    CompactJson(Path.Combine(folder, "circulation.json"));
                    var drafts = Path.Combine(folder, "circulation-drafts.db");
                    if (File.Exists(drafts))
                    {
                        using var db = new LiteDatabase(new ConnectionString { Filename = drafts, Connection = ConnectionType.Shared });
                        db.Rebuild();
                    }
                    break;
                case NdbType.Card:
                case NdbType.Vessel: CompactJson(LanvaNo.ViewModule.Option.OptionService.Instance.GetOption()[kind]); break;
                case NdbType.Schedule: CompactJson(Path.Combine(folder, "schedule.json")); break;
            }
        });

        private static void CompactJson(string path)
        {
            if (File.Exists(path))
                File.WriteAllText(path, JToken.Parse(File.ReadAllText(path)).ToString(Formatting.None));
        }
    }
}
