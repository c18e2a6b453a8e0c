using Jaldevo.App.Web;
using LanvaNo.Types.Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// The project tab: the tree of folders and projects (the user's own from the project store,
    /// those shared with him from the server), their mails, sharing and search.
    /// </summary>
    public partial class ProjectVM : ViewModelBase
    {
        public ProjectVM()
        {
            ProjectFolderVM = new ProjectFolderVM(this);
            ProjectShareVM = new ProjectShareVM(this);
            Search = new ProjectSearchVM(this);
        }

        public ProjectStore Store { get; private set; } = new ProjectStore();

        /// <summary>The root of the tree.</summary>
        public ProjectFolderVM ProjectFolderVM { get; }

        /// <summary>Every project of the tree.</summary>
        public ObservableCollection<ProjectItemVM> ProjectItemVMs { get; } = new ObservableCollection<ProjectItemVM>();

        public ProjectShareVM ProjectShareVM { get; }

        public ProjectShareVM ShareAgent => ProjectShareVM;

        public ProjectSearchVM Search { get; }

        public ObservableCollection<ProjectCommentVM> SearchCommentList => Search.SearchCommentList;

        internal static string CurrentUserId => MessageCore.User.Current?.UserLoginID;

        /// <summary>Reads the project store and, once signed in, the projects shared with the user.</summary>
        public async Task LoadAsync()
        {
            Store = ProjectStore.Load();
            ProjectFolderVM.Children.Clear();
            ProjectItemVMs.Clear();
            var folders = Store.Folders.ToDictionary(f => f.ProjectFolderId, f => new ProjectFolderVM(this, f));
            foreach (var folder in Store.Folders)
                AddNode(folder.ParentId != null && folders.TryGetValue(folder.ParentId, out var parent) ? parent : ProjectFolderVM, folders[folder.ProjectFolderId]);
            foreach (var project in Store.Projects)
                AddNode(project.ProjectFolderId != null && folders.TryGetValue(project.ProjectFolderId, out var parent) ? parent : ProjectFolderVM, new ProjectItemVM(this, project));
            if (CurrentUserId != null)
                await LoadSharedAsync();
        }

        /// <summary>Brings in the projects that other users share with the signed-in user.</summary>
        public async Task LoadSharedAsync()
        {
            var offered = await WebClient.GetInstance().PostAsync<JArray>("api/projects/shared", new { });
            foreach (ProjectItemVM received in ProjectItemVMs.Where(p => p.Item.OwnerId != null).ToList())
                RemoveNode(received);
            foreach (var share in offered)
            {
                var project = share["project"].ToObject<ProjectItem>();
                if ((string)share["state"] == "Owner")
                {
                    // A project handed over to the user: kept as his own from now on.
                    if (Store.Projects.All(p => p.ProjectItemId != project.ProjectItemId))
                    {
                        project.Sharing = SharingStatus.Sender;
                        Store.Projects.Add(project);
                        Store.Save();
                        AddNode(ProjectFolderVM, new ProjectItemVM(this, project));
                    }
                    continue;
                }
                var handedOver = Store.Projects.FirstOrDefault(p => p.ProjectItemId == project.ProjectItemId);
                if (handedOver != null)
                {
                    // The user's own project, whose owner he has made another user: shared with him now.
                    Store.Projects.Remove(handedOver);
                    Store.Save();
                    RemoveNode(ProjectItemVMs.First(vm => vm.Item == handedOver));
                }
                project.OwnerId = (string)share["ownerId"];
                project.Sharing = (string)share["state"] == "Active" ? SharingStatus.Receiver : SharingStatus.Invited;
                // An invited user sees the project's mails once he accepts it (AcceptShare).
                if (project.Sharing == SharingStatus.Invited)
                    project.Mails.Clear();
                AddNode(ProjectFolderVM, new ProjectItemVM(this, project) { IsOwnerOffered = (bool?)share["ownerOffer"] == true });
            }
            // The project shown is shown as the tree now holds it (one handed over is the user's own now).
            if (ProjectItemVM != null && !ProjectItemVMs.Contains(ProjectItemVM))
                ProjectItemVM = ProjectItemVMs.FirstOrDefault(p => p.Item.ProjectItemId == ProjectItemVM.Item.ProjectItemId);
        }

        internal static void CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new InputInvalidException("Enter a name.");
        }

        internal T AddNode<T>(ProjectFolderVM folder, T node) where T : ProjectTreeBaseVM
        {
            node.ParentVM = folder;
            folder.Children.Add(node);
            if (node is ProjectItemVM item)
                ProjectItemVMs.Add(item);
            return node;
        }

        private void RemoveNode(ProjectTreeBaseVM node)
        {
            node.ParentVM?.Children.Remove(node);
            if (node is ProjectItemVM item)
                ProjectItemVMs.Remove(item);
            foreach (var child in node.Children.ToList())
                RemoveNode(child);
        }

        /// <summary>Renames a folder or one of the user's own projects; a blank name, or a project shared with him, is refused.</summary>
        public async Task RenameAsync(ProjectTreeBaseVM node, string name)
        {
            CheckName(name);
            if (node is ProjectItemVM { CanEdit: false })
                throw new InputInvalidException("Only the project's owner can rename it.");
            if (node is ProjectFolderVM folder)
            {
                folder.ProjectFolder.Name = name;
                folder.RaiseNameChanged();
            }
            else if (node is ProjectItemVM item)
            {
                item.Item.Name = name;
                await item.PublishAsync();
            }
            Store.Save();
        }

        /// <summary>Moves a node into a folder; a folder can't go into itself or below itself.</summary>
        public void Move(ProjectTreeBaseVM node, ProjectFolderVM target)
        {
            for (var folder = target; folder != null; folder = folder.ParentVM)
                if (folder == node)
                    throw new InvalidOperationException("A folder can't be moved into itself.");
            node.ParentVM.Children.Remove(node);
            node.ParentVM = target;
            target.Children.Add(node);
            if (node is ProjectFolderVM moved)
                moved.ProjectFolder.ParentId = target.ProjectFolder?.ProjectFolderId;
            else if (node is ProjectItemVM item)
                item.Item.ProjectFolderId = target.ProjectFolder?.ProjectFolderId;
            Store.Save();
        }

        /// <summary>Deletes a folder with all it holds, or a project; a shared project's share ends.</summary>
        public async Task DeleteAsync(ProjectTreeBaseVM node)
        {
            foreach (var item in Descendants(node).OfType<ProjectItemVM>())
            {
                if (item.Item.Sharing == SharingStatus.Sender)
                    await WebClient.GetInstance().PostAsync<JObject>("api/projects/stop", new { projectId = item.Item.ProjectItemId });
                else if (item.Item.Sharing == SharingStatus.Receiver)
                    await WebClient.GetInstance().PostAsync<JObject>("api/projects/leave", new { projectId = item.Item.ProjectItemId });
                else if (item.Item.Sharing == SharingStatus.Invited)
                    await WebClient.GetInstance().PostAsync<JObject>("api/projects/reject", new { projectId = item.Item.ProjectItemId });
                Store.Projects.Remove(item.Item);
            }
            foreach (var folder in Descendants(node).OfType<ProjectFolderVM>())
                Store.Folders.Remove(folder.ProjectFolder);
            if (Descendants(node).Contains(ProjectItemVM))
                ProjectItemVM = null;
            RemoveNode(node);
            Store.Save();
        }

        private static IEnumerable<ProjectTreeBaseVM> Descendants(ProjectTreeBaseVM node) =>
            new[] { node }.Concat(node.Children.SelectMany(Descendants));

        /// <summary>
        /// Keeps the mails in the project, as the mail tab hands them on; a mail the project holds
        /// already (the same message id, or the same account, folder and UID) is left out;
        /// a mail in no account (a circulation's) is told apart by its message id alone. Gives
        /// the project mails added.
        /// </summary>
        public async Task<List<ProjectMessageVM>> AddMailsAsync(ProjectItemVM projectItemVM, IEnumerable<ProjectMail> mails)
        {
            var added = new List<ProjectMessageVM>();
            foreach (var mail in mails)
            {
                if (projectItemVM.Item.Mails.Any(m => (mail.MessageId != null && m.MessageId == mail.MessageId)
                    || (mail.AccountId != null && m.AccountId == mail.AccountId && m.FolderName == mail.FolderName && m.Uid == mail.Uid)))
                    continue;
                mail.DateSent = DateTime.Now;
                projectItemVM.Item.Mails.Add(mail);
                var messageVM = new ProjectMessageVM(projectItemVM, mail);
                projectItemVM.MessageList.Add(messageVM);
                added.Add(messageVM);
            }
            Store.Save();
            await projectItemVM.PublishAsync();
            return added;
        }

        /// <summary>
        /// The copy window's move of project mails into another project: with copy the mails stay
        /// in the projects they came from too.
        /// </summary>
        public Task MoveMessagesToFolderAsync(ProjectItemVM target, List<ProjectMessageVM> messages, bool copy, bool includeAttachments) =>
            ProjectMessageSaveHelper.MoveOrCopyToProject(this, target, messages, !copy, includeAttachments);

        /// <summary>
        /// Keeps circulation mails in the project: they are in no mail account, so the project
        /// keeps the circulation's subject, sender and sending date, one mail per member and round.
        /// </summary>
        public Task<List<ProjectMessageVM>> AddCirculationMessagesAsync(ProjectItemVM target, IEnumerable<Circulation.CirculationMessageVM> messages, bool includeAttachments) =>
            AddMailsAsync(target, messages.Select(message => new ProjectMail
            {
                MessageId = message.MessageId,
                Subject = message.Subject,
                Sender = message.From,
                Date = message.SentAt,
            }));

        /// <summary>Takes mails out of the project.</summary>
        public async Task RemoveMailsAsync(ProjectItemVM projectItemVM, IEnumerable<ProjectMessageVM> messages)
        {
            foreach (var message in messages.ToList())
            {
                projectItemVM.Item.Mails.Remove(message.Model);
                projectItemVM.MessageList.Remove(message);
            }
            Store.Save();
            await projectItemVM.PublishAsync();
        }
    }
}
