using LanvaNo.Types.Mail;
using System.Collections.Generic;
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
    }
}
