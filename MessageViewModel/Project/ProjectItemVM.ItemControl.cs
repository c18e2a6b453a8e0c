using LanvaNo.Types.Project;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>The project screen's comment work: the quick comment and the search of the project's comments.</summary>
    public partial class ProjectItemVM
    {
        /// <summary>What the user types: the quick comment and the comment search's keyword.</summary>
        public ProjectWorkCommentVM ProjectWorkCommentVM { get; } = new ProjectWorkCommentVM();

        /// <summary>The comments (replies too) that the last search found.</summary>
        public ObservableCollection<ProjectCommentVM> SearchedCommentVMs { get; } = new ObservableCollection<ProjectCommentVM>();

        /// <summary>The user sees the project's comments: he is signed in and has not only been invited to it.</summary>
        private bool CanReadComments => ProjectVM.CurrentUserId != null && ProjectItem.Sharing != SharingStatus.Invited;

        /// <summary>Refuses a comment on a project whose comments the user doesn't see.</summary>
        public Task StartProjectCommentEdit() =>
            CanReadComments ? Task.CompletedTask : throw new InputInvalidException("Comments can be written once you are signed in and have accepted the project.");

        /// <summary>Writes the quick comment on the project and empties it; false when it is blank.</summary>
        public async Task<bool> CreateSimpleComment()
        {
            var text = ProjectWorkCommentVM.SimpleContent?.Trim();
            if (string.IsNullOrEmpty(text))
                return false;
            await StartProjectCommentEdit();
            await ProjectAPIHelper.CreateProjectCommentAsync(this, new ProjectComment { CommentText = WebUtility.HtmlEncode(text) }, null);
            ProjectWorkCommentVM.SimpleContent = null;
            return true;
        }

        public async Task DeleteComment(ProjectCommentVM commentVM)
        {
            await ProjectAPIHelper.DeleteProjectCommentAsync(this, commentVM);
            SearchedCommentVMs.Remove(commentVM);
        }

        /// <summary>The comments are read whole (<see cref="LoadCommentsAsync"/>) the first time the list shows; there are no older ones to page in.</summary>
        public Task LoadOldComments(double verticalOffset, double viewportHeight, double extentHeight) =>
            CommentList.Any() || !CanReadComments ? Task.CompletedTask : LoadCommentsAsync();

        /// <summary>Finds the comments whose text holds the search keyword (ignoring case); all of them for a blank keyword.</summary>
        public async Task SearchComments()
        {
            var keyword = ProjectWorkCommentVM.SearchKeyword?.Trim() ?? string.Empty;
            await ShowSearchedAsync(c => c.Comment.PlainText.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Finds the comments written on the project mail or naming it.</summary>
        public Task SearchProjectCommentWithMail(string mailGuid, string mailSubject) =>
            ShowSearchedAsync(c => c.Comment.ProjectMessageId == mailGuid || c.Comment.RelatedMessageIds.Contains(mailGuid));

        private async Task ShowSearchedAsync(Func<ProjectCommentVM, bool> match)
        {
            await StartProjectCommentEdit();
            await LoadCommentsAsync();
            SearchedCommentVMs.Clear();
            foreach (var comment in CommentList.SelectMany(c => c.WithReplies).Where(match))
                SearchedCommentVMs.Add(comment);
        }
    }

    /// <summary>The comment the user is writing on the project screen, and the keyword he searches its comments for.</summary>
    public class ProjectWorkCommentVM : ViewModelBase
    {
        private string simpleContent;
        private string searchKeyword;

        public string SimpleContent { get => simpleContent; set => SetProperty(ref simpleContent, value); }

        public string SearchKeyword { get => searchKeyword; set => SetProperty(ref searchKeyword, value); }
    }
}
