namespace LanvaNo.Types.Option
{
    /// <summary>
    /// A rule of the spam filter: its name and the mail address (or domain) it matches. An
    /// allowed-domain rule may leave the address empty.
    /// </summary>
    public class AntiSpamRule : System.ICloneable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public bool IsAllowedDomain { get; set; }

        public object Clone() => MemberwiseClone();

        /// <summary>A rule with no name and no address yet, for the user to fill in.</summary>
        public static AntiSpamRule CreateNew()
        {
            return new AntiSpamRule { Name = string.Empty, Email = string.Empty };
        }
    }
}
