/*
 * Sends a project's comment requests to the server through WebClient and keeps the item's local
 * comment tree in step with what the server returns. Every write goes through SaveAsync, which
 * merges related-mail changes into the comment, recomputes its mentions from the project's active
 * sharers, and posts it. The create, update and delete methods then insert, refresh or remove the
 * matching ProjectCommentVM in CommentList or in a parent's Replies. Find walks that tree at any
 * depth, so replies nested under replies are found too. The server call always comes before the
 * local change, so a request that throws leaves the list as it was.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Project;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>A project's comments and members at the server.</summary>
    public static class ProjectAPIHelper
    {
        /// <summary>
        /// GetInstance is called on every access; the client is not kept in a field here.
        /// </summary>
        private static WebClient Client => WebClient.GetInstance();

        /// <summary>
        /// Returns the server's list for the item's ProjectItemId as it comes; CommentList is not
        /// touched here.
        /// </summary>
        public static Task<List<ProjectComment>> GetProjectCommentsAsync(ProjectItemVM projectItemVM) =>
            Client.PostAsync<List<ProjectComment>>("api/projects/comments", new { projectId = projectItemVM.Item.ProjectItemId });

        /// <summary>The users a comment on the project can mention: those who share it, the user himself aside.</summary>
        public static async Task<List<MentionMember>> GetMentionMembersAsync(ProjectItemVM projectItemVM)
        {
            // An unshared project returns an empty list without any request, so SaveAsync then
            // computes mentions against no members.
            if (projectItemVM.Item.Sharing == SharingStatus.None)
                return new List<MentionMember>();
            var users = await Client.PostAsync<List<ProjectSharedUser>>("api/projects/users", new { projectId = projectItemVM.Item.ProjectItemId });
            // Keeps only Active sharers and drops ProjectVM.CurrentUserId, so the current user
            // never appears in his own mention list.
            return users.Where(u => u.UserState == ProjectSharedUser.State.Active && u.Id != ProjectVM.CurrentUserId)
                .Select(u => new MentionMember { Id = u.Id, Name = u.Name }).ToList();
        }

        /// <summary>Writes a new comment on the project (a reply when it names its ParentId) and lists it.</summary>
        public static async Task<ProjectCommentVM> CreateProjectCommentAsync(ProjectItemVM projectItemVM, ProjectComment comment, List<ProjectCommentMessageRelation> relatedMessages)
        {
            var saved = await SaveAsync(projectItemVM, comment, relatedMessages, null);
            var commentVM = new ProjectCommentVM(projectItemVM.ProjectVM, projectItemVM, saved);
            // ParentId 0 marks a top-level comment. If a nonzero parent is not in the loaded tree,
            // Find returns null and the ?? below adds the reply to CommentList at top level rather
            // than dropping it.
            var parent = saved.ParentId == 0 ? null : Find(projectItemVM.CommentList, saved.ParentId);
            (parent?.Replies ?? projectItemVM.CommentList).Add(commentVM);
            return commentVM;
        }

        /// <summary>Writes a new comment on one of the project's mails.</summary>
        public static Task<ProjectCommentVM> CreateProjectCommentAsync(ProjectMessageVM projectMessageVM, ProjectComment comment, List<ProjectCommentMessageRelation> relatedMessages)
        {
            // Sets ProjectMessageId on the caller's own comment object before delegating, so the
            // caller sees the change after the call.
            comment.ProjectMessageId = projectMessageVM.Model.ProjectMessageId;
            return CreateProjectCommentAsync(projectMessageVM.ProjectItemVM, comment, relatedMessages);
        }

        /// <summary>Changes a comment of the user's own, with the mails it names.</summary>
        public static async Task UpdateProjectCommentAsync(ProjectItemVM projectItemVM, ProjectComment comment, List<ProjectCommentMessageRelation> addRelatedMessages, List<ProjectCommentMessageRelation> removeRelatedMessages)
        {
            var saved = await SaveAsync(projectItemVM, comment, addRelatedMessages, removeRelatedMessages);
            // Looks the comment up by the saved ID; when it is not in the loaded tree, the server
            // copy changes but nothing local does.
            Find(projectItemVM.CommentList, saved.ID)?.SetComment(saved);
        }

        /// <summary>
        /// Unlike the create overload for a mail, this one leaves comment.ProjectMessageId as the
        /// caller set it.
        /// </summary>
        public static Task UpdateProjectCommentAsync(ProjectMessageVM projectMessageVM, ProjectComment comment, List<ProjectCommentMessageRelation> addRelatedMessages, List<ProjectCommentMessageRelation> removeRelatedMessages) =>
            UpdateProjectCommentAsync(projectMessageVM.ProjectItemVM, comment, addRelatedMessages, removeRelatedMessages);

        public static async Task DeleteProjectCommentAsync(ProjectItemVM projectItemVM, ProjectCommentVM commentVM)
        {
            await Client.PostAsync<JObject>("api/projects/comments/delete", new { projectId = projectItemVM.Item.ProjectItemId, id = commentVM.Id });
            // Tries the top-level list first; a reply is not there, so its parent is found by
            // ParentId at any depth and the reply is removed from that parent's Replies.
            if (!projectItemVM.CommentList.Remove(commentVM))
                Find(projectItemVM.CommentList, commentVM.ParentId)?.Replies.Remove(commentVM);
        }

        private static async Task<ProjectComment> SaveAsync(ProjectItemVM projectItemVM, ProjectComment comment, List<ProjectCommentMessageRelation> add, List<ProjectCommentMessageRelation> remove)
        {
            // Additions run before removals, so an id in both lists ends up removed:
            // RelatedMessageIds [3] with add [3, 7] and remove [3] gives [7] and
            // HasRelatedMessages true. A null list counts as empty.
            foreach (var relation in add ?? new List<ProjectCommentMessageRelation>())
                if (!comment.RelatedMessageIds.Contains(relation.ProjectMessageId))
                    comment.RelatedMessageIds.Add(relation.ProjectMessageId);
            foreach (var relation in remove ?? new List<ProjectCommentMessageRelation>())
                comment.RelatedMessageIds.Remove(relation.ProjectMessageId);
            comment.HasRelatedMessages = comment.RelatedMessageIds.Count > 0;
            // Mentions are recomputed on every save, which costs a second request to the users
            // endpoint when the project is shared.
            comment.Mentions = comment.GetMentions(await GetMentionMembersAsync(projectItemVM));
            return await Client.PostAsync<ProjectComment>("api/projects/comments/save", new { projectId = projectItemVM.Item.ProjectItemId, comment });
        }

        /// <summary>
        /// Depth-first: each comment is checked, then its whole Replies subtree, before the next
        /// sibling, and FirstOrDefault stops at the first hit. For [A(1) with reply B(2), C(3)] and
        /// id 3, A and B miss, so A's branch yields null and C matches. No match anywhere returns
        /// null.
        /// </summary>
        private static ProjectCommentVM Find(IEnumerable<ProjectCommentVM> comments, long id) =>
            comments.Select(c => c.Id == id ? c : Find(c.Replies, id)).FirstOrDefault(c => c != null);
    }
}
