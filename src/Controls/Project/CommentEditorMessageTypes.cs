/*
 * Declares plain data classes with public get/set properties and no logic or validation. They are
 * grouped as a comment response, an attachment model, requests keyed by a comment Id, draft editor
 * requests and responses, and general messages carrying text, an image source or a URL. Each
 * property starts as null, zero or false until something assigns it.
 */
using System.Collections.Generic;

namespace LanvaNo.Controls.Project
{
    // req / res

    internal class CommentContextResponseObj
    {
        public int Id { get; set; }

        public string Body { get; set; }

        public string Author { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// Date is kept as a string, so nothing here parses it or fixes its format.
        /// </summary>
        public string Date { get; set; }

        public bool CanEdit { get; set; }

        public bool CanDelete { get; set; }

        public List<CommentAttachmentResponseObj> Attachments { get; set; }

        /// <summary>
        /// Holds the same type as its parent, so replies can nest to any depth, and each level has
        /// its own Attachments and permission flags.
        /// </summary>
        public List<CommentContextResponseObj> SubComments { get; set; }

        public double ScrollTop { get; set; }

        public string CurrentUserId { get; set; }
    }

    // model

    internal class CommentAttachmentResponseObj
    {
        public string Name { get; set; }

        public long Size { get; set; }
    }

    // req

    internal class CommentIdRequestObj
    {
        public int Id { get; set; }
    }

    internal class CommentScrollTopRequestObj
    {
        public int Id { get; set; }

        public double ScrollTop { get; set; }
    }

    internal class CommentAttachmentRequestObj
    {
        public int Id { get; set; }

        public int Index { get; set; }
    }

    // draft req / res

    internal class CommentDraftResponseObj
    {
        public string EditorUrl { get; set; }

        public List<CommentAttachmentResponseObj> Attachments { get; set; }

        public List<CommentMentionMemberResponseObj> MentionMembers { get; set; }
    }

    internal class CommentMentionMemberResponseObj
    {
        /// <summary>
        /// This member Id is a string, unlike the int Ids used for comments.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }
    }

    internal class DraftAttachmentRequestObj
    {
        public int Index { get; set; }
    }

    internal class CommentDraftRequestObj
    {
        /// <summary>
        /// Carries the same draft twice, once as Html and once as PlainText, next to the Id of the
        /// comment.
        /// </summary>
        public int Id { get; set; }

        public string Html { get; set; }

        public string PlainText { get; set; }
    }

    // common msg

    internal class CopyTextRequestObj
    {
        public string Text { get; set; }
    }

    internal class SaveImageRequestObj
    {
        public string Src { get; set; }
    }

    internal class OpenLinkRequestObj
    {
        public string Url { get; set; }
    }
}
