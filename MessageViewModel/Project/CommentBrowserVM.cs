using Jaldevo.App.Data;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project.CommentBrowserVM
{
    /// <summary>What the comment page's editor writes: a reply to a comment, or a change of one, with its files and whom it may mention.</summary>
    public class CommentDraft
    {
        public int DraftID { get; set; }

        /// <summary>The comment answered (a reply) or changed (an edit).</summary>
        public ProjectCommentVM Target { get; set; }

        public bool IsEdit { get; set; }

        public List<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();

        public List<MentionMember> Mentions { get; set; } = new List<MentionMember>();
    }

    /// <summary>The comment page's state: the comment shown and the one draft its editor writes.</summary>
    public class CommentBrowserVM
    {
        private int lastDraftId;

        public ProjectCommentVM CommentVM { get; set; }

        public CommentDraft Draft { get; private set; }

        public string CommentID => CommentVM?.Id.ToString();

        public int DraftID => Draft?.DraftID ?? 0;

        /// <summary>A file of this machine as a comment's attachment: its contents go with the comment to the server.</summary>
        public static MailAttachment ReadAttachment(string path) =>
            new MailAttachment { Name = Path.GetFileName(path), ContentType = MimeKit.MimeTypes.GetMimeType(path), Data = File.ReadAllBytes(path) };

        public Task<Result<CommentDraft>> CreateReplyDraftAsync(ProjectCommentVM commentVM) => CreateDraftAsync(commentVM, false);

        /// <summary>Only its writer changes a comment.</summary>
        public Task<Result<CommentDraft>> CreateEditDraftAsync(ProjectCommentVM commentVM) =>
            commentVM.CanEdit ? CreateDraftAsync(commentVM, true) : Task.FromResult(Result<CommentDraft>.Failure(Resource.Message_Project_ProjectAlarmCommentCannotEdit));

        private async Task<Result<CommentDraft>> CreateDraftAsync(ProjectCommentVM commentVM, bool isEdit)
        {
            var draft = new CommentDraft { DraftID = ++lastDraftId, Target = commentVM, IsEdit = isEdit };
            if (isEdit)
                draft.Attachments.AddRange(commentVM.Comment.Attachments);
            draft.Mentions = await ProjectAPIHelper.GetMentionMembersAsync(commentVM.ItemVM);
            Draft = draft;
            return Result<CommentDraft>.Success(draft);
        }

        public void AddAttachment(CommentDraft draft, IEnumerable<string> filePaths)
        {
            foreach (var path in filePaths)
                draft.Attachments.Add(ReadAttachment(path));
        }

        /// <summary>Takes out the attachment at the index; an index outside the list takes out none.</summary>
        public void RemoveAttachment(CommentDraft draft, int index)
        {
            if (index >= 0 && index < draft.Attachments.Count)
                draft.Attachments.RemoveAt(index);
        }

        public void RemoveDraft() => Draft = null;

        public void ClearDraft(int draftId)
        {
            if (DraftID == draftId)
                Draft = null;
        }

        /// <summary>The reply that the draft writes: null when it is not the open draft; refused without text or files.</summary>
        public Result<ProjectComment> CreateReply(int draftId, string html)
        {
            var draft = FindDraft(draftId, false);
            if (draft == null) return Result<ProjectComment>.Success(null);
            var comment = new ProjectComment { ProjectItemId = draft.Target.ProjectId, ParentId = draft.Target.Id, ProjectMessageId = draft.Target.Comment.ProjectMessageId };
            return Fill(comment, draft, html);
        }

        /// <summary>A copy of the changed comment with the draft's text and files; the shown comment stays as it is until it is saved.</summary>
        public Result<ProjectComment> CreateEditedComment(int draftId, string html)
        {
            var draft = FindDraft(draftId, true);
            if (draft == null) return Result<ProjectComment>.Success(null);
            return Fill((ProjectComment)draft.Target.Comment.Clone(), draft, html);
        }

        private CommentDraft FindDraft(int draftId, bool isEdit) => Draft != null && Draft.DraftID == draftId && Draft.IsEdit == isEdit ? Draft : null;

        private static Result<ProjectComment> Fill(ProjectComment comment, CommentDraft draft, string html)
        {
            comment.CommentText = html;
            comment.Attachments = new System.Collections.ObjectModel.ObservableCollection<MailAttachment>(draft.Attachments);
            if (string.IsNullOrWhiteSpace(comment.PlainText) && comment.Attachments.Count == 0)
                return Result<ProjectComment>.Failure(Resource.Msg_Project_Comment_No_Text);
            comment.Mentions = comment.GetMentions(draft.Mentions);
            return Result<ProjectComment>.Success(comment);
        }

        public async Task SaveReplyAsync(int draftId, ProjectComment comment)
        {
            var target = FindDraft(draftId, false)?.Target ?? CommentVM;
            await ProjectAPIHelper.CreateProjectCommentAsync(target.ItemVM, comment, null);
        }

        public Task UpdateCommentAsync(ProjectComment comment) =>
            ProjectAPIHelper.UpdateProjectCommentAsync(CommentVM.ItemVM, comment, null, null);

        /// <summary>Only its writer deletes a comment; the page's host deletes it once told (as the comment list does).</summary>
        public Result<ProjectCommentVM> DeleteComment(ProjectCommentVM commentVM) =>
            commentVM.CanEdit ? Result<ProjectCommentVM>.Success(commentVM) : Result<ProjectCommentVM>.Failure(Resource.Message_Project_ProjectAlarmCommentCannotEdit);
    }
}
