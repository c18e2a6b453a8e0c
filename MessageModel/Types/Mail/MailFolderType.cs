namespace LanvaNo.Types.Mail
{
    /// <summary>The special use of a mail folder; Normal for the user's own folders.</summary>
    public enum MailFolderType
    {
        Normal,
        Inbox,
        Sent,
        Drafts,
        Trash,
        Junk,
        Archive,
    }
}
