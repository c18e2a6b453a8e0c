using LanvaNo.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The custom mail menus of each project, kept in the active profile's folder
    /// (CustomMailMenus.json). Menus outside any project are kept under no project (null).
    /// </summary>
    public static class MailMenuCache
    {
        private const string FileName = "CustomMailMenus.json";
        private const string NoProjectKey = "";

        private static readonly object gate = new object();
        private static Dictionary<string, List<CustomMailMenu>> menus;

        /// <summary>Copies of the project's menus, in their saved order.</summary>
        public static List<CustomMailMenu> DeepCloneCustomMailMenu(int? project)
        {
            lock (gate)
            {
                return Load().TryGetValue(Key(project), out var list)
                    ? list.Select(menu => (CustomMailMenu)menu.Clone()).ToList()
                    : new List<CustomMailMenu>();
            }
        }

        /// <summary>
        /// Replaces the project's menus with the given ones, in their order, and saves them. A menu
        /// that has no number yet gets the next free one.
        /// </summary>
        public static void UpdateCustomMenu(int? project, List<CustomMailMenu> projectMenus)
        {
            lock (gate)
            {
                var all = Load();
                var nextId = all.Values.SelectMany(list => list).Concat(projectMenus).Select(menu => menu.Id).DefaultIfEmpty(0).Max() + 1;
                foreach (var menu in projectMenus.Where(menu => menu.Id == 0))
                    menu.Id = nextId++;

                all[Key(project)] = projectMenus.Select(menu => (CustomMailMenu)menu.Clone()).ToList();

                var folder = UserProfile.Active.Folder;
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, FileName), JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        private static string Key(int? project) => project?.ToString() ?? NoProjectKey;

        private static Dictionary<string, List<CustomMailMenu>> Load()
        {
            if (menus == null)
            {
                var path = Path.Combine(UserProfile.Active.Folder, FileName);
                menus = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, List<CustomMailMenu>>>(File.ReadAllText(path))
                    : new Dictionary<string, List<CustomMailMenu>>();
            }
            return menus;
        }
    }
}
