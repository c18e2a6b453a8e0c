/*
 * Backs up one project and, if it was received from another user, turns it into the user's own.
 * ExecuteAsync fetches the comments, walks the mails and comments while checking for cancellation
 * and raising Progress, then writes the project, mails and comments as indented JSON to a file
 * named by project id and time under Backups in the store's folder. For a received project it then
 * copies the messages, leaves the share, creates a personal copy and marks the item Personal.
 * Cancel signals the token source of the running ExecuteAsync.
 */
using LanvaNo.Types.Project;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// Backs a project up: its information, mails and comments go into a file under Backups in
    /// the profile's folder. A project received from another user is then kept as the user's own
    /// (Personal) project, and his share of the original ends.
    /// </summary>
    public class ProjectBackupVM : ViewModelBase
    {
        private readonly ProjectItemVM projectItemVM;
        /// <summary>
        /// A new source is made by each ExecuteAsync; before the first run it is null, so Cancel
        /// does nothing.
        /// </summary>
        private CancellationTokenSource cancellation;
        private bool executing;
        private int progress;
        private string backupPath;

        public ProjectBackupVM(ProjectItemVM projectItemVM)
        {
            this.projectItemVM = projectItemVM;
        }

        public bool Executing { get => executing; private set => SetProperty(ref executing, value); }

        /// <summary>How far the backup is, 0 to 100.</summary>
        public int Progress { get => progress; private set => SetProperty(ref progress, value); }

        /// <summary>The backup file once written.</summary>
        public string BackupPath { get => backupPath; private set => SetProperty(ref backupPath, value); }

        public void Cancel() => cancellation?.Cancel();

        public async Task ExecuteAsync()
        {
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Executing = true;
            Progress = 0;
            try
            {
                var item = projectItemVM.Item;
                var comments = ProjectVM.CurrentUserId == null ? new List<ProjectComment>() : await ProjectAPIHelper.GetProjectCommentsAsync(projectItemVM);
                // There is one step per mail, one per comment, and one for fetching the comments.
                // For example, 3 mails and 1 comment give 5 steps, so Progress moves 20, 40, 60,
                // 80, 100.
                var steps = item.Mails.Count + comments.Count + 1;
                var done = 1;
                Progress = 100 * done / steps;
                var mails = new List<ProjectMail>();
                foreach (var mail in item.Mails)
                {
                    token.ThrowIfCancellationRequested();
                    mails.Add(mail);
                    Progress = 100 * ++done / steps;
                }
                var kept = new List<ProjectComment>();
                foreach (var comment in comments)
                {
                    token.ThrowIfCancellationRequested();
                    kept.Add(comment);
                    Progress = 100 * ++done / steps;
                }
                // This is the last check before writing. The token also reaches the file write,
                // but the share steps below never check it.
                token.ThrowIfCancellationRequested();

                var store = projectItemVM.ProjectVM.Store;
                var folder = Path.Combine(store.Folder, "Backups");
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, $"{item.ProjectItemId}-{DateTime.Now:yyyyMMddHHmmss}.json");
                await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(new { project = item, mails, comments = kept }, Formatting.Indented), token);
                BackupPath = path;

                if (item.Sharing == SharingStatus.Receiver)
                {
                    // Its mails are read from the server while the share lasts: the user's own copy keeps them.
                    foreach (var message in projectItemVM.MessageList)
                        await message.CopyAsync();
                    // The messages are copied before the share is left, while they can still be
                    // read from the server.
                    var shareVM = projectItemVM.ProjectVM.ProjectShareVM;
                    shareVM.Initialize(projectItemVM);
                    await shareVM.LeaveShare();
                    // The new item keeps the name, remark and mails gathered above. It is dated
                    // now, and no comments are carried over.
                    var copy = new ProjectItem(item.Name, null) { CreatedDate = DateTime.Now, Remark = item.Remark, Mails = mails };
                    await projectItemVM.ProjectVM.ProjectFolderVM.CreateNewItem(copy);
                    item.Sharing = SharingStatus.Personal;
                }
                Progress = 100;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // This runs whether the backup completed, was cancelled or threw. Exceptions other
                // than cancellation still reach the caller.
                Executing = false;
            }
        }
    }
}
