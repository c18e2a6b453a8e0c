using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The folder's members that the account and folder tree calls.</summary>
    public partial class MailFolderVM
    {
        private bool isVisible = true;

        /// <summary>Folder lists the tree keeps as text; an IMAP folder reads its own from its server, so Data stays empty.</summary>
        public sealed class FolderTreeData
        {
            public string Data { get; set; }
        }

        public FolderTreeData TreeData { get; } = new FolderTreeData();

        /// <summary>Whether the tree shows the folder.</summary>
        public bool IsVisible { get => isVisible; set => SetProperty(ref isVisible, value); }

        public bool HasVisibleSubfolders => SubFolders.Any(folder => folder.IsVisible || folder.HasVisibleSubfolders);

        /// <summary>The name as the tree's editor holds it.</summary>
        public string GetName() => Name;

        /// <summary>Puts a name back in the tree without renaming the folder on the server.</summary>
        public void SetName(string name) => SetNameWithoutUpdate(name);

        public Task RenameMailFolderAsync(string newName) => RenameFolderAsync(newName);

        public Task UpdateFolderAsync() => RenameFolderAsync(Name);

        /// <summary>Marks the folder's messages read, and with includeSubfolders those of the folders under it.</summary>
        public async Task MarkAllAsRead(bool includeSubfolders)
        {
            await MarkAllAsRead();
            if (includeSubfolders)
                foreach (var folder in Descendants())
                    await folder.MarkAllAsRead();
        }

        public Task Refresh(bool force) => Refresh();

        /// <summary>
        /// Moves the folder, with the folders under it, under another folder of its account or to
        /// its top; the account's tree is read again, and the folder of the account that the list
        /// showed is shown again (under its new name when it moved).
        /// </summary>
        public async Task MoveToAsync(MailTreeBaseVM target)
        {
            var moved = await MailService.Instance.MoveFolderAsync(Account.MailAccount, FullName, (target as MailFolderVM)?.FullName);
            var shown = Account.Descendants().Contains(Account.SelectedFolder) ? Account.SelectedFolder : null;
            var shownName = shown == this || shown?.IsDescendantOf(this) == true ? moved.FullName + shown.FullName.Substring(FullName.Length) : shown?.FullName;
            KeepStoredNames(moved.FullName);
            await Account.LoadFoldersAsync();
            if (shown != null)
                Account.SelectedFolder = Account.GetMailFolderByPath(shownName);
        }
    }
}
