using Newtonsoft.Json;
using System;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A mail account: its address, the password that signs in to its servers, the IMAP server
    /// that holds its mail and the SMTP server that sends it.
    /// </summary>
    public class MailAccount
    {
        /// <summary>The account's id in the program's store.</summary>
        public string Sid { get; set; } = Guid.NewGuid().ToString("N");

        public string EmailAddress { get; set; }

        /// <summary>The address under the names the register window reads and sets it by.</summary>
        [JsonIgnore]
        public string MailAddress { get => EmailAddress; set => EmailAddress = value; }

        [JsonIgnore]
        public string EmailAccount { get => EmailAddress; set => EmailAddress = value; }

        [JsonIgnore]
        public string Email { get => EmailAddress; set => EmailAddress = value; }

        public string DisplayName { get; set; }

        /// <summary>The file the account's data is saved to, when the user picks one.</summary>
        public string FilePath { get; set; }

        public string Password { get; set; }

        public MailAccountType Type { get; set; } = MailAccountType.Imap;

        public MailAccountPermission AccountPermission { get; set; }

        public MailServer IncomingServer { get; set; } = new MailServer();

        public MailServer OutgoingServer { get; set; } = new MailServer();

        /// <summary>Whether the SMTP server is signed in to before sending.</summary>
        public bool UseSmtpAuthentication { get; set; } = true;

        /// <summary>Whether the servers' SSL mode, protocol and authentication methods are the user's own.</summary>
        public bool UseCustomOption { get; set; }

        /// <summary>True until the account is kept in the program's store.</summary>
        [JsonIgnore]
        public bool IsNew { get; set; } = true;

        /// <summary>The user name for the incoming server: its own one when set, else the address.</summary>
        public string IncomingUserName => string.IsNullOrEmpty(IncomingServer.UserName) ? EmailAddress : IncomingServer.UserName;

        /// <summary>Only Microsoft 365 group mailboxes are group mailboxes.</summary>
        public bool IsGroupMailBox() => Type == MailAccountType.GroupMailbox;
    }
}
