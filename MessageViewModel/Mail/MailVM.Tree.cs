using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The members that the account and folder tree calls.</summary>
    public partial class MailVM
    {
        private MailTreeBaseVM targetMailTreeBaseVM;

        /// <summary>The account or folder that a drag in the account tree is over, or null.</summary>
        public MailTreeBaseVM TargetMailTreeBaseVM { get => targetMailTreeBaseVM; set => SetProperty(ref targetMailTreeBaseVM, value); }

        public MailVM MailManager => this;

        /// <summary>Moves the messages into the folder, one by one.</summary>
        public async Task MoveMailsAsync(List<MailMessageVM> mails, MailFolderVM folder)
        {
            foreach (var mail in mails)
                await mail.MoveToAsync(folder);
        }

        /// <summary>Whether the tree's favourites show the folder of this use from all accounts (kept with the favourite folders).</summary>
        public static bool GetIsFavoriteAllFolder(MailFolderType type) => MailStore.Active?.Favorites.Contains("*/" + type) == true;

        public static void SetFavoriteAllFolder(MailFolderType type, bool visible)
        {
            var favorites = MailStore.Active.Favorites;
            favorites.Remove("*/" + type);
            if (visible)
                favorites.Add("*/" + type);
            MailStore.Active.Save();
        }

        /// <summary>The uses that the account menu's favourite folders gather from all accounts, with their names.</summary>
        private static readonly Dictionary<MailFolderType, string> AllFolderNames = new Dictionary<MailFolderType, string>
        {
            { MailFolderType.Inbox, "Inbox" },
            { MailFolderType.Starred, "Starred" },
            { MailFolderType.Sent, "Sent" },
            { MailFolderType.Unread, "Unread" },
            { MailFolderType.HasCards, "With cards" },
        };

        /// <summary>The tree's node of favourites.</summary>
        public MailFavoritesVM Favorites { get; } = new MailFavoritesVM();

        /// <summary>The tree's top nodes: the favourites, then the accounts in their order.</summary>
        public ObservableCollection<object> TreeNodes { get; } = new ObservableCollection<object>();

        /// <summary>Fills the favourites: the uses chosen in the account menu, from all accounts, then each account's favourite folders.</summary>
        public void LoadFavorites()
        {
            Favorites.SubFolders.Clear();
            foreach (var type in AllFolderNames.Keys.Where(GetIsFavoriteAllFolder))
                Favorites.SubFolders.Add(new MailFavoriteVM(AllFolderNames[type], new MailAllAccountsFolderVM(this, type, AllFolderNames[type])));
            foreach (var account in MailAccounts)
                foreach (var folder in account.Favorites)
                    Favorites.SubFolders.Add(new MailFavoriteVM(folder.Name + " (" + account.Name + ")", folder));
        }

        /// <summary>Keeps the tree's top nodes, and the favourites, in step with the accounts and their favourite folders.</summary>
        private void FollowAccounts()
        {
            TreeNodes.Add(Favorites);
            foreach (var account in MailAccounts)
            {
                TreeNodes.Add(account);
                account.PropertyChanged += Account_PropertyChanged;
            }
            MailAccounts.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Move)
                    TreeNodes.Move(e.OldStartingIndex + 1, e.NewStartingIndex + 1);
                else
                {
                    foreach (MailAccountVM removed in e.OldItems ?? new List<MailAccountVM>())
                        TreeNodes.Remove(removed);
                    foreach (MailAccountVM added in e.NewItems ?? new List<MailAccountVM>())
                    {
                        TreeNodes.Insert(MailAccounts.IndexOf(added) + 1, added);
                        added.PropertyChanged += Account_PropertyChanged;
                    }
                }
                LoadFavorites();
            };
            LoadFavorites();
        }

        private void Account_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MailAccountVM.Favorites))
                LoadFavorites();
        }
    }
}
