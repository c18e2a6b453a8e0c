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
        // The favourites that gather one use from all accounts.
        Starred,
        Unread,
        HasCards,
        // The other folder classes of an Exchange mailbox, which the tree gives their own icons.
        InOut,
        Tasks,
        EventsFolder,
        AllQueryFolder,
        InFolderFilter,
        OutboxFolder,
        JournalFolder,
        NotesFolder,
        // Gmail's folder of the mails it rates important.
        Important,
        UserCreate = Normal,
        Default = Normal,
    }

    public static class MailFolderTypeExtensions
    {
        /// <summary>Whether the folder gathers messages from all accounts rather than holding its own.</summary>
        public static bool IsFavoriteFolder(this MailFolderType type) => type == MailFolderType.Starred || type == MailFolderType.Unread || type == MailFolderType.HasCards;
    }
}
