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
    /// <summary>A comment of a project, with its replies.</summary>
    public class ProjectCommentVM : ViewModelBase
    {
        public ProjectCommentVM(ProjectVM projectVM, ProjectItemVM itemVM, ProjectComment comment)
        {
            ItemVM = itemVM;
            Comment = comment;
            comment.ProjectItemId ??= itemVM.Item.ProjectItemId;
            LoadAsync();
            Replies.CollectionChanged += (s, e) => Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The comment, its replies or its files changed: its page shows it again.</summary>
        public event EventHandler Updated;

        /// <summary>The related mails are listed (LoadAsync).</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>Lists the project mails that the comment names, as its project holds them (all of them: nothing is paged).</summary>
        public Task LoadAsync()
        {
            RelatedMessageList.Clear();
            foreach (var message in ItemVM.MessageList.Where(m => Comment.RelatedMessageIds.Contains(m.Model.ProjectMessageId)))
                RelatedMessageList.Add(message);
            IsLoaded = true;
            return Task.CompletedTask;
        }

        /// <summary>This comment or one of its replies (at any depth) by id; null when none.</summary>
        public ProjectCommentVM FindMemberOrNull(long id) =>
            Id == id ? this : Replies.Select(r => r.FindMemberOrNull(id)).FirstOrDefault(r => r != null);

        public ProjectItemVM ItemVM { get; }

        public ProjectComment Comment { get; private set; }

        public ProjectComment Model => Comment;

        public long Id => Comment.ID;

        public string ProjectId => Comment.ProjectItemId;

        public long ParentId => Comment.ParentId;

        public string Content => Comment.CommentText;

        public DateTime WriteDate => Comment.WriteDate;

        public bool IsNew => Comment.ID == 0;

        public bool IsMine => IsNew || Comment.WriterId == ProjectVM.CurrentUserId;

        /// <summary>Only its writer changes a comment.</summary>
        public bool CanEdit => IsMine;

        public bool IsEditable => CanEdit;

        /// <summary>The comment was sent to the user by another user of the project.</summary>
        public bool IsSent => !IsNew && !IsMine;

        public async Task MarkAsReadAsync()
        {
            await WebClient.GetInstance().PostAsync<JObject>("api/projects/comments/read", new { projectId = ProjectId, id = Id });
            Comment.IsRead = true;
            RaisePropertyChanged(nameof(Comment));
        }

        /// <summary>Confirms the writer's alarm: the comment no longer asks this user.</summary>
        public async Task ConfirmAlarmAsync()
        {
            await WebClient.GetInstance().PostAsync<JObject>("api/projects/comments/confirm", new { projectId = ProjectId, id = Id });
            Comment.UseAlarm = false;
            RaisePropertyChanged(nameof(Comment));
        }

        public ObservableCollection<ProjectCommentVM> Replies { get; } = new ObservableCollection<ProjectCommentVM>();

        /// <summary>The comment and its replies, theirs too, at every depth.</summary>
        public IEnumerable<ProjectCommentVM> WithReplies => new[] { this }.Concat(Replies.SelectMany(reply => reply.WithReplies));

        /// <summary>The project mails that the comment names.</summary>
        public ObservableCollection<ProjectMessageVM> RelatedMessageList { get; } = new ObservableCollection<ProjectMessageVM>();

        internal void SetComment(ProjectComment comment)
        {
            Comment = comment;
            LoadAsync();
            RaisePropertyChanged(null);
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
