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
    /// A project as the project screens show it: its information, its mails and its comments.
    /// </summary>
    public partial class ProjectItemVM : ProjectTreeBaseVM
    {
        /// <summary>The tag of a project whose work has ended.</summary>
        public const string CompletedTag = "Completed";

        public ProjectItemVM(ProjectItem projectItem)
        {
            ProjectItem = projectItem;
            projectItem.PropertyChanged += (sender, e) =>
            {
                RaisePropertyChanged(e.PropertyName);
                if (e.PropertyName == nameof(SharingStatus))
                {
                    RaisePropertyChanged(nameof(IsInvited));
                    RaisePropertyChanged(nameof(IsReceived));
                }
            };
            foreach (var mail in projectItem.Mails)
                MessageList.Add(new ProjectMessageVM(this, mail));
        }

        public ProjectItemVM(ProjectVM projectVM, ProjectItem projectItem) : this(projectItem)
        {
            ProjectVM = projectVM;
        }

        public ProjectItem ProjectItem { get; }

        public ProjectItem Item => ProjectItem;

        public ProjectItem Model => ProjectItem;

        public ProjectVM ProjectVM { get; }

        public override string Name => ProjectItem.Name;

        public string Tag => ProjectItem.RealEndDateTime != null ? CompletedTag : null;

        /// <summary>The project's mails.</summary>
        public ObservableCollection<ProjectMessageVM> MessageList { get; } = new ObservableCollection<ProjectMessageVM>();

        /// <summary>The mail list shows every mail of the project, not threads.</summary>
        public bool IsAll => true;

        /// <summary>A project's mails are all in its store: the list never waits for more.</summary>
        public bool IsFetching => false;

        /// <summary>Nothing more to fetch: the project's mails are all in <see cref="MessageList"/>.</summary>
        public Task FetchAsync(int count) => Task.CompletedTask;

        /// <summary>The project's comments as threads: each with its replies.</summary>
        public ObservableCollection<ProjectCommentVM> CommentList { get; } = new ObservableCollection<ProjectCommentVM>();

        /// <summary>The signed-in user may change the project: it is his own.</summary>
        public bool CanEdit => ProjectItem.OwnerId == null;

        /// <summary>The project is offered to the user, who has not accepted or refused it yet.</summary>
        public bool IsInvited => ProjectItem.Sharing == SharingStatus.Invited;

        /// <summary>The project is shared with the user by its owner; he may leave it.</summary>
        public bool IsReceived => ProjectItem.Sharing == SharingStatus.Receiver;

        private bool isOwnerOffered;

        /// <summary>The project's owner offers it to the user, who has not answered yet.</summary>
        public bool IsOwnerOffered { get => isOwnerOffered; set => SetProperty(ref isOwnerOffered, value); }

        /// <summary>
        /// The name of the user in the project's share list with the given id (compared ignoring
        /// case), or null when no such user is listed.
        /// </summary>
        public string OwnerName(string ownerUserId) =>
            ProjectItem.SharedUsers.FirstOrDefault(user => string.Equals(user.Id, ownerUserId, StringComparison.OrdinalIgnoreCase))?.Name;

        /// <summary>Saves the owner's changes to the project's information (name, remark, plan and real dates).</summary>
        public Task OwnerUpdateAsync(ProjectItem projectItem)
        {
            ProjectVM.CheckName(projectItem.Name);
            ProjectVM.Store.Save();
            RaisePropertyChanged(nameof(Tag));
            return PublishAsync();
        }

        /// <summary>Reads a shared project's share list (<see cref="ProjectItem.SharedUsers"/>), whose names the information shows.</summary>
        public Task ProjectShareVMPreLoad()
        {
            if (ProjectItem.Sharing == SharingStatus.None)
                return Task.CompletedTask;
            var share = new ProjectShareVM(ProjectVM);
            share.Initialize(this);
            return share.Refresh();
        }

        /// <summary>The folders from the tree's root down to the project, then the project.</summary>
        public List<ProjectTreeBaseVM> GetPathList()
        {
            var path = new List<ProjectTreeBaseVM> { this };
            for (var folder = ParentVM; folder != null; folder = folder.ParentVM)
                path.Insert(0, folder);
            return path;
        }

        /// <summary>Reads the project's comments from the server and threads them.</summary>
        public async Task LoadCommentsAsync()
        {
            var comments = (await ProjectAPIHelper.GetProjectCommentsAsync(this)).Select(c => new ProjectCommentVM(ProjectVM, this, c)).ToList();
            CommentList.Clear();
            foreach (var comment in comments)
            {
                var parent = comments.FirstOrDefault(c => c.Id == comment.ParentId && comment.ParentId != 0);
                if (parent != null)
                    parent.Replies.Add(comment);
                else
                    CommentList.Add(comment);
            }
        }

        /// <summary>
        /// Sends the owner's copy of a shared project to the server, for the users it is shared
        /// with, and then each of its mails that the server has not had yet (as the project's copy
        /// or the owner's account keeps it), for them to read.
        /// </summary>
        internal async Task PublishAsync()
        {
            if (ProjectItem.Sharing != SharingStatus.Sender)
                return;
            var answer = await WebClient.GetInstance().PostAsync<JObject>("api/projects/share", new { projectId = ProjectItem.ProjectItemId, project = ProjectItem });
            var missing = answer["missing"]?.Values<string>().ToList() ?? new List<string>();
            foreach (var message in MessageList.Where(m => missing.Contains(m.Model.ProjectMessageId)).ToList())
            {
                using var content = new System.IO.MemoryStream();
                await (await message.GetMessageAsync()).WriteToAsync(content);
                await WebClient.GetInstance().PostAsync<JObject>("api/projects/mails/upload", new { projectId = ProjectItem.ProjectItemId, messageId = message.Model.ProjectMessageId, content = Convert.ToBase64String(content.ToArray()) });
            }
        }
    }
}
