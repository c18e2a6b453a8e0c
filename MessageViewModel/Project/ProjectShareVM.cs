using Jaldevo.App.Web;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Contacts;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// Sharing a project through the server: the owner starts and stops the share, invites users
    /// and lets them go; a user it is offered to accepts or refuses it, and may leave it later.
    /// </summary>
    public class ProjectShareVM : ViewModelBase
    {
        private readonly ProjectVM projectVM;
        private ProjectItemVM projectItemVM;

        public ProjectShareVM(ProjectVM projectVM)
        {
            this.projectVM = projectVM;
        }

        private static WebClient Client => WebClient.GetInstance();

        public ProjectItemVM ProjectItemVM => projectItemVM;

        private ProjectItem Item => projectItemVM.Item;

        public bool HasShareProject => Item.Sharing != SharingStatus.None;

        public string ShareUrl => Item.ShareData?.ShareUrl;

        /// <summary>The share list, the owner first.</summary>
        public ObservableCollection<ProjectSharedUser> SharedUsers { get; } = new ObservableCollection<ProjectSharedUser>();

        /// <summary>The signed-in user's id, as the share lists name him.</summary>
        public string CurrentUserId => ProjectVM.CurrentUserId;

        /// <summary>
        /// The users whom the signed-in user shares his other projects with, and those of his
        /// address book (the contact centre's, by their e-mail address), whom this project's share
        /// list does not hold yet: those he may invite.
        /// </summary>
        public List<ProjectSharedUser> CoworkedUsers => projectVM.ProjectItemVMs
            .Where(vm => vm != projectItemVM)
            .SelectMany(vm => vm.Item.SharedUsers ?? new List<ProjectSharedUser>())
            .Concat(ContactManager.Instance.Contacts.Select(contact => new ProjectSharedUser { Id = contact.Pid, Name = contact.Name }))
            .Where(user => !string.IsNullOrEmpty(user.Id) && user.Id != CurrentUserId && SharedUsers.All(shared => shared.Id != user.Id))
            .GroupBy(user => user.Id)
            .Select(group => new ProjectSharedUser { Id = group.Key, Name = group.First().Name })
            .ToList();

        public void Initialize(ProjectItemVM projectItemVM)
        {
            this.projectItemVM = projectItemVM;
            SharedUsers.Clear();
            RaisePropertyChanged(null);
        }

        /// <summary>Reads the share list, and the address book whom the user may invite, from the server.</summary>
        public async Task Refresh()
        {
            var users = HasShareProject ? await Post<List<ProjectSharedUser>>("users") : new List<ProjectSharedUser>();
            if (HasShareProject)
                await ContactManager.Instance.LoadAsync();
            Item.SharedUsers = users;
            SharedUsers.Clear();
            foreach (var user in users)
                SharedUsers.Add(user);
            RaisePropertyChanged(nameof(CoworkedUsers));
        }

        public async Task ShareStart()
        {
            var answer = await Client.PostAsync<JObject>("api/projects/share", new { projectId = Item.ProjectItemId, project = Item });
            Item.ShareData = new ProjectShareData { ShareUrl = (string)answer["shareUrl"] };
            Item.Sharing = SharingStatus.Sender;
            projectVM.Store.Save();
            await Refresh();
        }

        public async Task ShareStop()
        {
            await Post<JObject>("stop");
            Item.ShareData = null;
            Item.Sharing = SharingStatus.None;
            projectVM.Store.Save();
            await Refresh();
        }

        public async Task ChangeLinkPageUrl()
        {
            var answer = await Post<JObject>("link");
            Item.ShareData = new ProjectShareData { ShareUrl = (string)answer["shareUrl"] };
            projectVM.Store.Save();
        }

        /// <summary>
        /// Offers the shared project to an active user of its share list; once he accepts
        /// (<see cref="AutoAcceptChangingProjectOwner"/>) he owns it, and the signed-in user sees it
        /// as one shared with him (<see cref="ProjectVM.LoadSharedAsync"/>).
        /// </summary>
        public Task ChangeSharedUserState(ProjectSharedUser user) =>
            Post<JObject>("owner", new { projectId = Item.ProjectItemId, user = user.Id });

        /// <summary>The user it was offered to takes the project over: his store keeps it as his own.</summary>
        public async Task AutoAcceptChangingProjectOwner()
        {
            await Post<JObject>("owner/accept");
            await projectVM.LoadSharedAsync();
        }

        public async Task AutoRejectChangingProjectOwner()
        {
            await Post<JObject>("owner/reject");
            projectItemVM.IsOwnerOffered = false;
        }

        public Task AutoReject() => RejectShare();

        /// <summary>Offers the shared project to the users; a user let go before is offered it again.</summary>
        public async Task Invite(List<string> userIds)
        {
            await Post<JObject>("invite", new { projectId = Item.ProjectItemId, users = userIds });
            await Refresh();
        }

        /// <summary>Ends the share for the users; with shareEndMessage they are told that it ended.</summary>
        public async Task UnshareRange(List<string> userIds, bool shareEndMessage)
        {
            await Post<JObject>("unshare", new { projectId = Item.ProjectItemId, users = userIds, message = shareEndMessage });
            await Refresh();
        }

        /// <summary>Takes the offered project: its mails and comments are the user's to see.</summary>
        public async Task AcceptShare(ProjectItemVM offered)
        {
            var answer = await Client.PostAsync<JObject>("api/projects/accept", new { projectId = offered.Item.ProjectItemId });
            var project = answer["project"].ToObject<ProjectItem>();
            offered.Item.Name = project.Name;
            offered.Item.Mails.Clear();
            offered.MessageList.Clear();
            foreach (var mail in project.Mails)
            {
                offered.Item.Mails.Add(mail);
                offered.MessageList.Add(new ProjectMessageVM(offered, mail));
            }
            offered.Item.Sharing = SharingStatus.Receiver;
        }

        public async Task RejectShare()
        {
            await Post<JObject>("reject");
            Drop();
        }

        public async Task LeaveShare()
        {
            await Post<JObject>("leave");
            Drop();
        }

        private void Drop()
        {
            projectItemVM.ParentVM?.Children.Remove(projectItemVM);
            projectVM.ProjectItemVMs.Remove(projectItemVM);
            if (projectVM.ProjectItemVM == projectItemVM)
                projectVM.ProjectItemVM = null;
        }

        private Task<T> Post<T>(string action, object body = null) =>
            Client.PostAsync<T>("api/projects/" + action, body ?? new { projectId = Item.ProjectItemId });
    }
}
