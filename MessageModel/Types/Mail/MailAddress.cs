namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A mail address with the name shown for it.
    /// </summary>
    public class MailAddress
    {
        public string DisplayName { get; set; }

        public string Email { get; set; }

        /// <summary>The name shown for the address, or the address itself when it has no name.</summary>
        public string GetDisplayName()
        {
            return string.IsNullOrWhiteSpace(DisplayName) ? Email : DisplayName;
        }

        /// <summary>
        /// The address as a mail header writes it, "Name &lt;address&gt;", or the bare address when it
        /// has no name.
        /// </summary>
        public string AddressFull()
        {
            return string.IsNullOrWhiteSpace(DisplayName) ? Email : DisplayName + " <" + Email + ">";
        }

        /// <summary>Two mail addresses are the same when their addresses are (ignoring case) and their names shown.</summary>
        public override bool Equals(object obj)
        {
            return obj is MailAddress other && string.Equals(Email, other.Email, System.StringComparison.OrdinalIgnoreCase) && DisplayName == other.DisplayName;
        }

        public override int GetHashCode()
        {
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode(Email ?? string.Empty);
        }
    }
}
