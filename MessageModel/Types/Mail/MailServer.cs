namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// One server of a mail account (IMAP in, SMTP out): where it is, how the connection is
    /// secured and who signs in to it when that isn't the account itself.
    /// </summary>
    public class MailServer
    {
        public string Host { get; set; }

        public int Port { get; set; }

        /// <summary>A user name of its own for this server (the outgoing server's "separate account").</summary>
        public bool UseSeparateAccount { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>The custom option window's own account for the outgoing server.</summary>
        public bool UseCustomAccount { get; set; }

        public string CustomAccount { get; set; }

        public string CustomAccountPassword { get; set; }

        /// <summary>A <see cref="MailSslMode"/>; used when the account uses custom options.</summary>
        public int SslMode { get; set; }

        /// <summary>A <see cref="MailSslProtocol"/>; used when the account uses custom options.</summary>
        public int SslProtocol { get; set; }

        /// <summary>A <see cref="MailAuthenticationMethods"/>; used when the account uses custom options.</summary>
        public int AuthenticationMethods { get; set; }

        public MailServer Clone() => (MailServer)MemberwiseClone();
    }
}
