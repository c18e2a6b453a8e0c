using LanvaNo.ViewModel.BackgroundTask;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The account's mail received as a task of the background task manager.</summary>
    public partial class MailAccountVM
    {
        /// <summary>Reads the account's folders (with their counts) from its server again; a failure ends the task with the server's message.</summary>
        public IBackgroundTaskVM GetBackgroundTask() => new BackgroundTaskVM(Name, async progress =>
        {
            if (!await LoadFoldersAsync())
                throw new MailException(Status.ErrorMessage);
            return string.Empty;
        });
    }
}
