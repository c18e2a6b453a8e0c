namespace LanvaNo.Types.Extensions
{
    /// <summary>
    /// The field names of the mail list's columns (<c>MailItemListControl</c>): the members of the row's
    /// <c>MailMessageVM</c> that each column shows and sorts by.
    /// </summary>
    public class FileTypesExtension
    {
        public const string TargetTargetFolder = "Folder";
        public const string TargetStarred = "Flagged";
        public const string TargetDirectAttachments = "HasAttachments";
        public const string TargetFromName = "From";
        public const string TargetSubject = "Subject";
        public const string TargetSchedule = "Schedule";
        public const string TargetBody = "Alarm";
        public const string TargetHighPriority = "Priority";
        public const string TargetMailLabels = "Labels";
        public const string TargetDate = "ReceivedDate";
    }
}
