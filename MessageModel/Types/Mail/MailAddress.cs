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
    }
}
