/*
 * Plain property bags, one per kind of message request, each holding only the fields that request
 * needs. Most carry a message Id, plus a text, index, image source, link or screen position. None
 * has behaviour, and none refers to another.
 */
using System;

namespace LanvaNo.Controls.Mail
{
    internal class MessageIdRequestObj
    {
        public string Id { get; set; }
    }

    internal class MessageAttachmentRequestObj
    {
        public string Id { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// Unlike the attachment request, Index is nullable here, so it can be left unset instead of
    /// defaulting to 0.
    /// </summary>
    internal class MessageCardRequestObj
    {
        public string Id { get; set; }
        public int? Index { get; set; }
    }

    internal class MessageCreateCardRequestObj
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }

    internal class MessageReplyScheduleRequestObj
    {
        public string Id { get; set; }
        public string Status { get; set; }
    }

    internal class MessageCopyTextRequestObj
    {
        public string Text { get; set; }
    }

    internal class MessageSaveImageRequestObj
    {
        public string Src { get; set; }
    }

    internal class MessageOpenLinkRequestObj
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// The three string fields are separate and each stays null unless assigned.
    /// </summary>
    internal class MessageShowPopupMenuRequestObj
    {
        public string Id { get; set; }
        public double ClientX { get; set; }
        public double ClientY { get; set; }
        public string ImageSrc { get; set; }
        public string LinkHref { get; set; }
        public string SelectedText { get; set; }
    }

    internal class MessageShowModalImageRequestObj
    {
        public string Src { get; set; }
    }
}
