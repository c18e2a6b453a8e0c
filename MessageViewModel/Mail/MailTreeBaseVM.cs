using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// A node of the account and folder tree: an account or one of its folders, with the folders
    /// under it.
    /// </summary>
    public abstract class MailTreeBaseVM : ViewModelBase
    {
        private string name;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        /// <summary>The account the node belongs to.</summary>
        public abstract MailAccountVM Account { get; }

        public ObservableCollection<MailFolderVM> SubFolders { get; } = new ObservableCollection<MailFolderVM>();

        /// <summary>The full name of the IMAP folder that new folders go under; null at the top.</summary>
        protected abstract string FolderPath { get; }

        /// <summary>Creates a folder under this node on the server and adds it to the tree.</summary>
        public async Task<MailFolderVM> CreateFolderAsync(string folderName)
        {
            var folder = await MailService.Instance.CreateFolderAsync(Account.MailAccount, FolderPath, folderName);
            // A name that the server has already (it answers ALREADYEXISTS) is the folder the tree shows.
            var existing = SubFolders.FirstOrDefault(subFolder => subFolder.FullName == folder.FullName);
            if (existing != null)
                return existing;
            var folderVM = new MailFolderVM(folder, this);
            SubFolders.Add(folderVM);
            return folderVM;
        }

        /// <summary>Deletes the folder under this node on the server and takes it from the tree.</summary>
        public async Task DeleteFolderAsync(MailFolderVM folder)
        {
            await MailService.Instance.DeleteFolderAsync(Account.MailAccount, folder.FullName);
            var deletedFolders = new[] { folder }.Concat(folder.Descendants()).ToList();
            foreach (var deleted in deletedFolders)
                Account.SetFavorite(deleted, false);
            // The list no longer shows a folder that is gone (receiving would look for it).
            if (deletedFolders.Contains(Account.SelectedFolder))
                Account.SelectedFolder = null;
            SubFolders.Remove(folder);
        }

        /// <summary>Renames the node; an account's name is its display name, a folder's is renamed on the server.</summary>
        public abstract Task RenameFolderAsync(string newName);

        /// <summary>Shows the name again without asking the server (after a refused rename).</summary>
        public void SetNameWithoutUpdate(string newName) => Name = newName;

        /// <summary>This node's folders and all the folders under them.</summary>
        public IEnumerable<MailFolderVM> Descendants() => SubFolders.SelectMany(folder => new[] { folder }.Concat(folder.Descendants()));

        /// <summary>The folder under this node with the given full name, or null.</summary>
        public MailFolderVM GetMailFolderByPath(string fullName) => Descendants().FirstOrDefault(folder => folder.FullName == fullName);

        /// <summary>Whether this node lies under the other one.</summary>
        public bool IsDescendantOf(MailTreeBaseVM other) => this is MailFolderVM folder && (folder.Parent == other || folder.Parent.IsDescendantOf(other));
    }
}
