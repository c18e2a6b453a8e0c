namespace LanvaNo.Types.Mail
{
    /// <summary>A signature of the user's: its name and the HTML put above (Contents) and below (FooterContents) a mail.</summary>
    public class Signature
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Contents { get; set; }

        public string FooterContents { get; set; }
    }
}
