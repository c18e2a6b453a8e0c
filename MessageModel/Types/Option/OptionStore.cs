using LanvaNo.Core;
using Newtonsoft.Json;
using System.IO;

namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The options of each page, kept as JSON files in the "Options" folder of the active profile
    /// (the app's data folder). A page that was never saved reads as its defaults.
    /// </summary>
    public static partial class OptionStore
    {
        private const string FolderName = "Options";

        private static string Folder => Path.Combine(UserProfile.Active.Folder, FolderName);

        public static T Load<T>(string name, System.Func<T> defaults = null) where T : new()
        {
            var path = Path.Combine(Folder, name + ".json");
            var option = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
            return option ?? (defaults != null ? defaults() : new T());
        }

        public static void Save<T>(string name, T option)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name + ".json"), JsonConvert.SerializeObject(option, Formatting.Indented));
            Saved?.Invoke(name, option);
        }

        /// <summary>Drops every saved page, so each reads as its defaults again.</summary>
        public static void DeleteAll()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
