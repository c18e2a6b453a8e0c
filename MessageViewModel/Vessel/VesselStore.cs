using Jaldevo.Types;
using LanvaNo.Types.Vessel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LanvaNo.ViewModel.Vessel
{
    /// <summary>
    /// The vessel list on this machine: its folders and vessels, kept as JSON in the storage page's
    /// vessel database (normally Vessel.ndb in the active profile's folder), with the next ids to hand out.
    /// </summary>
    public class VesselStore
    {
        public List<VesselFolder> Folders { get; set; } = new List<VesselFolder>();

        public List<Jaldevo.Types.Vessel> Vessels { get; set; } = new List<Jaldevo.Types.Vessel>();

        /// <summary>The ids of the vessels archived out of the list.</summary>
        public List<int> ArchivedIds { get; set; } = new List<int>();

        public int LastFolderId { get; set; }

        public int LastVesselId { get; set; }

        private static string FilePath => LanvaNo.ViewModule.Option.OptionService.Instance.GetOption().VesselDbFilePath;

        public static VesselStore Load()
            => File.Exists(FilePath) ? JsonConvert.DeserializeObject<VesselStore>(File.ReadAllText(FilePath)) : new VesselStore();

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
