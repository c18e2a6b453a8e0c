using LanvaNo.Types;
using LanvaNo.Types.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using MailAddress = System.Net.Mail.MailAddress;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A mail account of the program: the top node of its folder tree, its connection status and
    /// the jobs on its folders and rules.
    /// </summary>
    public partial class MailAccountVM : MailTreeBaseVM
    {
        private MailAddress accountEmailAddress;
        private bool isDefault;
        private NodeStatusData status = new NodeStatusData();

        public MailAccountVM(MailAccount account)
        {
            MailAccount = account;
            Name = string.IsNullOrEmpty(account.DisplayName) ? account.EmailAddress : account.DisplayName;
            if (!string.IsNullOrEmpty(account.EmailAddress))
                accountEmailAddress = new MailAddress(account.EmailAddress, account.DisplayName ?? "");
        }

        public MailAccount MailAccount { get; }

        public override MailAccountVM Account => this;

        protected override string FolderPath => null;

        /// <summary>The account's own mail address.</summary>
        public MailAddress AccountEmailAddress { get => accountEmailAddress; set => SetProperty(ref accountEmailAddress, value); }

        /// <summary>Whether mails go out from this account unless the user picks another.</summary>
        public bool IsDefault { get => isDefault; set => SetProperty(ref isDefault, value); }

        /// <summary>What went wrong when the account last reached its servers; None when nothing did.</summary>
        public NodeStatusData Status
        {
            get => status;
            set
            {
                if (SetProperty(ref status, value))
                    RaisePropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>Whether the account reaches its servers.</summary>
        public bool IsActive => Status.Status == NodeStatus.None;

        /// <summary>The main window's view model that the account's windows work in; set by the program.</summary>
        public PortalVM PortalVM { get; set; }

        public int UnreadCount => Descendants().Sum(folder => folder.UnreadCount);

        /// <summary>
        /// Reads the account's folders from its IMAP server into the tree. A failure sets Status
        /// with the server's message and leaves the tree as it was.
        /// </summary>
        public async Task<bool> LoadFoldersAsync()
        {
            List<MailFolder> folders;
            try
            {
                folders = await MailService.Instance.GetFoldersAsync(MailAccount);
            }
            catch (Exception exception)
            {
                SetFailed(exception);
                return false;
            }
            SubFolders.Clear();
            var byName = new Dictionary<string, MailFolderVM>();
            foreach (var folder in folders)
            {
                MailTreeBaseVM parent = folder.ParentFullName != null && byName.TryGetValue(folder.ParentFullName, out var parentVM) ? parentVM : this;
                var folderVM = new MailFolderVM(folder, parent);
                byName[folder.FullName] = folderVM;
                parent.SubFolders.Add(folderVM);
            }
            Status = new NodeStatusData();
            RaisePropertyChanged(nameof(UnreadCount));
            RaiseFavoritesChanged();
            return true;
        }

        /// <summary>The account's special folder of the given use, or null.</summary>
        public MailFolderVM GetFolder(MailFolderType type) => Descendants().FirstOrDefault(folder => folder.FolderType == type);

        /// <summary>An account's name in the tree is its display name, kept in the store.</summary>
        public override Task RenameFolderAsync(string newName)
        {
            MailAccount.DisplayName = newName;
            Name = newName;
            MailStore.Active.Save();
            RaiseFavoritesChanged();
            return Task.CompletedTask;
        }

        #region Favourites

        internal bool IsFavorite(string fullName) => MailStore.Active.Favorites.Contains(MailAccount.Sid + "/" + fullName);

        internal void SetFavorite(MailFolderVM folder, bool favorite)
        {
            var key = MailAccount.Sid + "/" + folder.FullName;
            var favorites = MailStore.Active.Favorites;
            if (favorite && !favorites.Contains(key))
                favorites.Add(key);
            else if (!favorite)
                favorites.Remove(key);
            MailStore.Active.Save();
            folder.IsFavorite = favorite;
            RaiseFavoritesChanged();
        }

        /// <summary>The account's favourite folders.</summary>
        public IEnumerable<MailFolderVM> Favorites => Descendants().Where(folder => folder.IsFavorite);

        /// <summary>Tells the tree's favourites that the account's favourite folders (or their names) changed.</summary>
        internal void RaiseFavoritesChanged() => RaisePropertyChanged(nameof(Favorites));

        #endregion

        #region Rules

        /// <summary>The account's rules in their order.</summary>
        public List<MailRule> Rules => MailStore.Active.Rules.Where(rule => rule.AccountSid == MailAccount.Sid).OrderBy(rule => rule.Order).ToList();

        /// <summary>
        /// Runs the account's rules, in their order, on the folder's messages: each rule acts on
        /// the messages still there that meet all its conditions. Returns how many messages the
        /// rules acted on.
        /// </summary>
        public async Task<int> ApplyRulesAsync(MailFolderVM folder)
        {
            var count = 0;
            foreach (var rule in Rules)
            {
                var messages = await folder.GetMessagesAsync();
                var matching = await MailRuleEngine.MatchAsync(this, rule, folder, messages);
                count += await MailRuleEngine.ApplyAsync(this, rule, folder, matching);
            }
            return count;
        }

        #endregion
    }
}
