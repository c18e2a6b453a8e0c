using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The folder manager: the account's folders with a check for each favourite; OK keeps the
    /// checked folders as the account's favourites.
    /// </summary>
    public class FolderManagerVM : ViewModelBase
    {
        private readonly MailAccountVM account;
        private readonly Dictionary<MailFolderVM, bool> checks = new Dictionary<MailFolderVM, bool>();

        public FolderManagerVM(MailAccountVM account)
        {
            this.account = account;
        }

        public ObservableCollection<MailFolderVM> Folders => account.SubFolders;

        /// <summary>Reads the account's folders from its server.</summary>
        public Task Init() => account.LoadFoldersAsync();

        /// <summary>Checks or unchecks the folder and every folder under it.</summary>
        public void SetAllCheckState(MailFolderVM folder, bool isChecked)
        {
            foreach (var item in new[] { folder }.Concat(folder.Descendants()))
                checks[item] = isChecked;
        }

        public async Task ApplyAsync()
        {
            foreach (var (folder, isChecked) in checks)
                await folder.SetFavoriteAsync(isChecked);
        }
    }
}
