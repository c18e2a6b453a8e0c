using LanvaNo.Core;
using LanvaNo.Types.Card;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>
    /// A user's DWT presets, which the mail analysis filters offer. They are kept as JSON in the
    /// user's folder under the profile's folder.
    /// </summary>
    public class DwtOptionVM : ViewModelBase
    {
        private const string FileName = "DwtOption.json";

        private static readonly Dictionary<string, DwtOptionVM> instances = new Dictionary<string, DwtOptionVM>();

        private readonly string path;
        private List<DwtItem> dwtItems;

        private DwtOptionVM(string path)
        {
            this.path = path;
            dwtItems = File.Exists(path)
                ? JsonConvert.DeserializeObject<List<DwtItem>>(File.ReadAllText(path)) ?? new List<DwtItem>()
                : new List<DwtItem>();
        }

        /// <summary>The presets of the given user, read from the user's folder on first use.</summary>
        public static DwtOptionVM GetInstance(string userLoginId)
        {
            lock (instances)
            {
                if (instances.TryGetValue(userLoginId, out var instance) == false)
                {
                    instance = new DwtOptionVM(Path.Combine(UserProfile.Active.Folder, userLoginId, FileName));
                    instances.Add(userLoginId, instance);
                }
                return instance;
            }
        }

        /// <summary>The presets in their order; setting the list replaces and saves it.</summary>
        public List<DwtItem> DwtItems
        {
            get => dwtItems;
            set
            {
                if (SetProperty(ref dwtItems, value))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(dwtItems, Formatting.Indented));
                }
            }
        }
    }
}
