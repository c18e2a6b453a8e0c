namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A folder of a mail account's IMAP server: its full path, its last name, its special use
    /// and its counts.
    /// </summary>
    public class MailFolder
    {
        public string FullName { get; set; }

        public string Name { get; set; }

        /// <summary>The full name of the folder above, or null for a top folder.</summary>
        public string ParentFullName { get; set; }

        public MailFolderType Type { get; set; }

        /// <summary>Non-zero for a folder of special use, which the tree does not delete.</summary>
        public int NoDelete => Type == MailFolderType.Normal ? 0 : 1;

        public int MessageCount { get; set; }

        public int UnreadCount { get; set; }

        /// <summary>Whether the folder can hold messages (some servers' folders only hold folders).</summary>
        public bool ItemUsable { get; set; } = true;
    }
}
