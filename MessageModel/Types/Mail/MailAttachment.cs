namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A file attached to a mail: its name, type and contents, or the file on this machine that
    /// holds it (LocalPath).
    /// </summary>
    public class MailAttachment
    {
        public string Name { get; set; }

        public string FileName { get => Name; set => Name = value; }

        public string ContentType { get; set; }

        public byte[] Data { get; set; }

        public long Size => Data?.LongLength ?? 0;

        public string LocalPath { get; set; }
    }
}
