using LanvaNo.Types;
using LanvaNo.ViewModel.BackgroundTask;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account's mail received as a task of the background task manager.</summary>
    public partial class MailAccountVM
    {
        /// <summary>Receives the account's mail (ReceiveAsync); a failure ends the task with the server's message.</summary>
        public IBackgroundTaskVM GetBackgroundTask() => new BackgroundTaskVM(Name, async progress =>
        {
            if (!await ReceiveAsync())
                throw new MailException(Status.ErrorMessage);
            return string.Empty;
        });

        /// <summary>
        /// Reads the folders' unread counts from the server into the tree's folders, which stay as
        /// they are (the first time, the folders are read), and puts the new mail at the top of
        /// the shown folder's list; an analysis account's new mail goes to the analysis. A failure
        /// sets Status with the server's message.
        /// </summary>
        public async Task<bool> ReceiveAsync()
        {
            if (!SubFolders.Any() && !await LoadFoldersAsync())
                return false;
            try
            {
                var folders = (await MailService.Instance.GetFoldersAsync(MailAccount)).ToDictionary(folder => folder.FullName);
                foreach (var folderVM in Descendants().Where(folderVM => folders.ContainsKey(folderVM.FullName)))
                    folderVM.UnreadCount = folders[folderVM.FullName].UnreadCount;
                if (SelectedFolder != null)
                    await SelectedFolder.ReceiveNewMessagesAsync();
                await HandNewMailToMmaAsync();
            }
            catch (Exception exception)
            {
                SetFailed(exception);
                return false;
            }
            Status = new NodeStatusData();
            RaisePropertyChanged(nameof(UnreadCount));
            return true;
        }

        /// <summary>The account's status after a failure to reach its server: the sign-in refused, or the server not reached.</summary>
        private void SetFailed(Exception exception) =>
            Status = new NodeStatusData { Status = exception is MailKit.Security.AuthenticationException ? NodeStatus.AccountSetting : NodeStatus.ServerAccess, ErrorMessage = exception.Message };
    }
}
