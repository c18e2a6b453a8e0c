namespace LanvaNo.Types.Option
{
    /// <summary>The compose page: the default sender account, the default font, and replies.</summary>
    public class MailComposeSettings
    {
        public string DefaultSenderSid { get; set; }

        public string DefaultFontName { get; set; } = "Arial";

        public int DefaultFontSize { get; set; } = 10;

        public bool DoNotIncludeOriginalMessageForReply { get; set; }
    }
}
