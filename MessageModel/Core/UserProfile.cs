using Newtonsoft.Json;
using System;
using System.IO;

namespace LanvaNo.Core
{
    /// <summary>
    /// The settings kept on this machine: the server's address and what the sign-in window saves.
    /// They are stored as JSON in the profile's folder.
    /// </summary>
    public class UserProfile
    {
        public const string DefaultServerHost = "http://localhost:8765/";
        private const string FileName = "profile.json";

        private static UserProfile active;

        public UserProfile(string folder)
        {
            Folder = folder;
            var path = Path.Combine(folder, FileName);
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), this);
        }

        /// <summary>
        /// The profile under the user's application data folder unless another one was set.
        /// </summary>
        public static UserProfile Active
        {
            get => active ??= new UserProfile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanvaNo"));
            set => active = value;
        }

        [JsonIgnore]
        public string Folder { get; }

        public string ServerHost { get; set; } = DefaultServerHost;
        public string SavedUserId { get; set; }
        public string SavedPassword { get; set; }
        public bool IsSaveId { get; set; }
        public bool IsSavePassword { get; set; }
        public bool IsSignInAuto { get; set; }
        public bool IsOrganization { get; set; }
        public string Domain { get; set; }
        public bool IsSignInAutoSso { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, FileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
