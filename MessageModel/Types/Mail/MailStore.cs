using LanvaNo.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// What the program keeps of the mail on this machine: the accounts in their order, the
    /// favourite folders, the labels, the rules and the rules that failed. The mail itself stays
    /// on the accounts' servers. Stored as JSON in the active profile's folder.
    /// </summary>
    public partial class MailStore
    {
        private const string FileName = "mail.json";

        public static MailStore Load(string folder)
        {
            var store = new MailStore { Folder = folder };
            var path = Path.Combine(folder, FileName);
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), store);
            foreach (var account in store.Accounts)
                account.IsNew = false;
            return store;
        }

        private static MailStore active;

        /// <summary>The store of the active profile, read again when another profile became active.</summary>
        public static MailStore Active
        {
            get
            {
                if (active == null || active.Folder != UserProfile.Active.Folder)
                    active = Load(UserProfile.Active.Folder);
                return active;
            }
        }

        [JsonIgnore]
        public string Folder { get; private set; }

        public List<MailAccount> Accounts { get; set; } = new List<MailAccount>();

        /// <summary>Favourite folders as "account sid/folder full name".</summary>
        public List<string> Favorites { get; set; } = new List<string>();

        public List<MailLabel> Labels { get; set; } = new List<MailLabel>();

        public List<MailRule> Rules { get; set; } = new List<MailRule>();

        public List<MailFailureRule> FailureRules { get; set; } = new List<MailFailureRule>();

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, FileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
