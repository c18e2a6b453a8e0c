using LanvaNo.Core;
using LanvaNo.Types.Project;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// The user's project folders and own projects (with their mails), kept in projects.json in
    /// the profile's folder. Projects received from other users stay on the server.
    /// </summary>
    public class ProjectStore
    {
        private const string FileName = "projects.json";

        public List<ProjectFolder> Folders { get; set; } = new List<ProjectFolder>();

        public List<ProjectItem> Projects { get; set; } = new List<ProjectItem>();

        [JsonIgnore]
        public string Folder { get; private set; }

        public static ProjectStore Load(string folder = null)
        {
            folder ??= UserProfile.Active.Folder;
            var path = Path.Combine(folder, FileName);
            var store = File.Exists(path) ? JsonConvert.DeserializeObject<ProjectStore>(File.ReadAllText(path)) : new ProjectStore();
            store.Folder = folder;
            return store;
        }

        /// <summary>Where the project keeps its own copy of a mail put into it from the mail tab.</summary>
        public string MailPath(ProjectMail mail) => Path.Combine(Folder, "ProjectMails", mail.ProjectMessageId + ".eml");

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, FileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
