using System;
using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A comment on a project, or on one of its mails; a reply names the comment it answers.
    /// </summary>
    public class ProjectComment : ICloneable
    {
        public long ID { get; set; }

        public string Guid { get; set; } = System.Guid.NewGuid().ToString("N");

        public string ProjectItemId { get; set; }

        /// <summary>The comment this one answers, or 0.</summary>
        public long ParentId { get; set; }

        /// <summary>The project mail that the comment is about, or null.</summary>
        public string ProjectMessageId { get; set; }

        /// <summary>The comment as the editor writes it (HTML).</summary>
        public string CommentText { get; set; }

        public string WriterId { get; set; }

        public string WriterName { get; set; }

        public DateTime WriteDate { get; set; }

        public bool HasRelatedMessages { get; set; }

        /// <summary>The signed-in user has read the comment.</summary>
        public bool IsRead { get; set; }

        /// <summary>The writer asks the project's users to confirm the comment; for a reader, his confirmation is still due.</summary>
        public bool UseAlarm { get; set; }

        /// <summary>The project mails that the comment names.</summary>
        public List<string> RelatedMessageIds { get; set; } = new List<string>();

        public List<MentionMember> Mentions { get; set; } = new List<MentionMember>();

        /// <summary>The files attached to the comment, kept with it as a mail's attachments are.</summary>
        public ObservableCollection<MailAttachment> Attachments { get; set; } = new ObservableCollection<MailAttachment>();

        public string PlainText => System.Net.WebUtility.HtmlDecode(Regex.Replace(CommentText ?? string.Empty, "<[^>]*>", string.Empty));

        /// <summary>The members the comment mentions ("@name"), among those that can be mentioned.</summary>
        public List<MentionMember> GetMentions(IEnumerable<MentionMember> members)
        {
            var text = PlainText;
            return members.Where(m => Regex.IsMatch(text, "@" + Regex.Escape(m.Name) + @"(?!\w)")).ToList();
        }

        /// <summary>A copy to edit: its lists and attachments are its own.</summary>
        public object Clone() => Newtonsoft.Json.JsonConvert.DeserializeObject<ProjectComment>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
    }

    /// <summary>A user that a comment can mention.</summary>
    public class MentionMember
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>The picture the editor shows beside the name; empty for none.</summary>
        public string ProfileImageUrl { get; set; } = "";
    }

    /// <summary>A comment's link to a project mail.</summary>
    public class ProjectCommentMessageRelation
    {
        public ProjectCommentMessageRelation() { }

        public ProjectCommentMessageRelation(ProjectMail mail) => ProjectMessageId = mail.ProjectMessageId;

        public string ProjectMessageId { get; set; }
    }

    /// <summary>What a user of a shared project did with one of its mails.</summary>
    public class ProjectMessageActivity
    {
        public string UserId { get; set; }

        public string Action { get; set; }

        public DateTime Date { get; set; }
    }
}
