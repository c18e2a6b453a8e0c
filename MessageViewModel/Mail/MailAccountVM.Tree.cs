using LanvaNo.Types;
using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account's members that the account and folder tree calls.</summary>
    public partial class MailAccountVM
    {
        private bool isEnabled = true;
        private MailFolderVM selectedFolder;

        public string AccountId => MailAccount.Sid;

        /// <summary>Whether the account's node is shown as usable; a reconnect sets it.</summary>
        public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }

        /// <summary>The folder of this account whose messages are shown.</summary>
        public MailFolderVM SelectedFolder { get => selectedFolder; set => SetProperty(ref selectedFolder, value); }

        /// <summary>The server refused the account's sign-in.</summary>
        public bool IsAuthorizationRequired => (Status.Status & NodeStatus.AccountSetting) != 0;

        /// <summary>The account's server could not be reached.</summary>
        public bool IsConnectionFailed => (Status.Status & NodeStatus.ServerAccess) != 0;

        public bool IsOffice365 => MailAccount.Type == MailAccountType.Exchange || MailAccount.Type == MailAccountType.Outlook;

        /// <summary>Signs in again and reads the folders; false when the server still refuses or can't be reached.</summary>
        public Task<bool> ReconnectAsync() => LoadFoldersAsync();

        /// <summary>As ReconnectAsync, for the tree's menu (the owner window shows nothing here).</summary>
        public async Task<bool?> Reconnect(object owner) => await LoadFoldersAsync();

        public Task<int> ApplyFolderRulesAsync(MailFolderVM folder) => ApplyRulesAsync(folder);

        /// <summary>Keeps the account's name, edited in the tree.</summary>
        public Task UpdateAccountAsync() => RenameFolderAsync(Name);

        /// <summary>Reads the folders again and gives the account's status.</summary>
        public async Task<NodeStatusData> GetNodeStatus()
        {
            await LoadFoldersAsync();
            return Status;
        }

        /// <summary>Keeps the account's changed settings and reads its folders with them.</summary>
        public async Task UpdateAccount(MailAccount account)
        {
            Name = string.IsNullOrEmpty(account.DisplayName) ? account.EmailAddress : account.DisplayName;
            MailStore.Active.Save();
            await LoadFoldersAsync();
        }

        /// <summary>Keeps the account's settings in the store.</summary>
        public Task SaveAsync(MailAccount account, bool notify)
        {
            MailStore.Active.Save();
            return Task.CompletedTask;
        }

        /// <summary>Copies the messages into the folder, one by one.</summary>
        public async Task CopyMailsAsync(List<MailMessageVM> mails, MailFolderVM folder)
        {
            foreach (var mail in mails)
                await mail.CopyToAsync(folder);
        }
    }

    /// <summary>
    /// The account's status under the name the tree reads; declared out of the class, where the
    /// name would hide the NodeStatus enum that the class reads.
    /// </summary>
    public static class MailAccountVMTreeExtensions
    {
        extension(MailAccountVM accountVM)
        {
            public NodeStatusData NodeStatus => accountVM.Status;
        }
    }
}
