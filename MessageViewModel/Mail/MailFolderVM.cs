using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A folder of an account's IMAP server in the tree: its counts, its special use, whether it
    /// is a favourite, and the folder jobs (rename, delete, empty, read all, create under it).
    /// </summary>
    public partial class MailFolderVM : MailTreeBaseVM
    {
        private int unreadCount;
        private bool isFavorite;
        private bool isBusy;

        public MailFolderVM(MailFolder folder, MailTreeBaseVM parent)
        {
            Folder = folder;
            Parent = parent;
            Name = folder.Name;
            unreadCount = folder.UnreadCount;
            isFavorite = Account?.IsFavorite(folder.FullName) == true;
        }

        public MailFolder Folder { get; private set; }

        public MailFolder MailFolder => Folder;

        public string FullName => Folder.FullName;

        public MailFolderType FolderType => Folder.Type;

        /// <summary>The account or folder above.</summary>
        public MailTreeBaseVM Parent { get; private set; }

        public MailTreeBaseVM ParentVM => Parent;

        public bool IsRootFolder => Parent is MailAccountVM;

        public override MailAccountVM Account => Parent.Account;

        protected override string FolderPath => FullName;

        public int UnreadCount { get => unreadCount; set => SetProperty(ref unreadCount, value); }

        public bool IsFavorite { get => isFavorite; set => SetProperty(ref isFavorite, value); }

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        /// <summary>Renames the folder on the server; its full name and those of the folders under it follow.</summary>
        public override async Task RenameFolderAsync(string newName)
        {
            var oldFullName = FullName;
            var renamed = await MailService.Instance.RenameFolderAsync(Account.MailAccount, FullName, newName);
            KeepStoredNames(renamed.FullName);
            foreach (var folder in Descendants())
                folder.Folder.FullName = renamed.FullName + folder.FullName.Substring(oldFullName.Length);
            Folder = renamed;
            Name = renamed.Name;
            RaisePropertyChanged(nameof(FullName));
            Account.RaiseFavoritesChanged();
        }

        /// <summary>
        /// Favourites and rules keep folders by full name: those of this folder and the ones under
        /// it follow it to its new full name.
        /// </summary>
        internal void KeepStoredNames(string newFullName)
        {
            var store = MailStore.Active;
            var sid = Account.MailAccount.Sid;
            var actions = store.Rules.Where(rule => rule.AccountSid == sid).SelectMany(rule => rule.Actions)
                .Where(action => action.ActionType is RuleActionType.MoveMessageToFolder or RuleActionType.CopyMessageToFolder).ToList();
            foreach (var folder in new[] { this }.Concat(Descendants()))
            {
                var newName = newFullName + folder.FullName.Substring(FullName.Length);
                var favorite = store.Favorites.IndexOf(sid + "/" + folder.FullName);
                if (favorite >= 0)
                    store.Favorites[favorite] = sid + "/" + newName;
                foreach (var action in actions.Where(action => action.Value == folder.FullName))
                    action.Value = newName;
            }
            store.Save();
        }

        public Task DeleteAsync() => Parent.DeleteFolderAsync(this);

        public Task<MailFolderVM> CreateSubfolderAsync(string folderName) => CreateFolderAsync(folderName);

        /// <summary>Deletes every message of the folder.</summary>
        public async Task EmptyAsync()
        {
            await MailService.Instance.EmptyFolderAsync(Account.MailAccount, FullName);
            UnreadCount = 0;
            await RefreshShownListAsync();
        }

        public async Task MarkAllAsRead()
        {
            await MailService.Instance.MarkAllAsReadAsync(Account.MailAccount, FullName);
            UnreadCount = 0;
            await RefreshShownListAsync();
        }

        /// <summary>The favourites that gather this folder's messages with other folders'.</summary>
        internal HashSet<MailFolderVM> GatheredBy { get; } = new HashSet<MailFolderVM>();

        /// <summary>Reads the list again where it is shown, as this folder or in a favourite that gathers it (after a job that changed its messages).</summary>
        internal Task RefreshShownListAsync() => Task.WhenAll(GatheredBy.Append(this).Where(list => list.Account?.SelectedFolder == list).Select(list => list.LoadMessagesAsync()));

        /// <summary>Reads the folder's unread count again.</summary>
        public async Task Refresh()
        {
            var messages = await MailService.Instance.GetMessagesAsync(Account.MailAccount, FullName);
            UnreadCount = messages.Count(message => !message.Read);
        }

        /// <summary>The folder's messages.</summary>
        public async Task<List<MailMessageVM>> GetMessagesAsync()
        {
            var headers = await MailService.Instance.GetMessagesAsync(Account.MailAccount, FullName);
            return headers.Select(header => new MailMessageVM(header, this)).ToList();
        }

        public Task AddToFavoritesAsync() => SetFavoriteAsync(true);

        public Task RemoveFromFavoritesAsync() => SetFavoriteAsync(false);

        public Task SetFavoriteAsync(bool favorite)
        {
            Account.SetFavorite(this, favorite);
            return Task.CompletedTask;
        }
    }
}
