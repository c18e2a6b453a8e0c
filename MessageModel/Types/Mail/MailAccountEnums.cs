using System;

namespace LanvaNo.Types.Mail
{
    /// <summary>How an account reaches its mail.</summary>
    public enum MailAccountType
    {
        Imap,
        Exchange,
        Outlook,
        Gmail,
        GroupMailbox,
        Pop,
    }

    /// <summary>What the user may do with a shared account.</summary>
    public enum MailAccountPermission
    {
        Owner,
        Manager,
        Member,
    }

    /// <summary>How a connection to a mail server is secured.</summary>
    public enum MailSslMode
    {
        Auto,
        None,
        SslOnConnect,
        StartTls,
        StartTlsWhenAvailable,
    }

    /// <summary>The TLS versions a connection may use; None lets the system choose.</summary>
    [Flags]
    public enum MailSslProtocol
    {
        None = 0,
        Tls12 = 1,
        Tls13 = 2,
    }

    /// <summary>The sign-in methods a connection may use; None lets the server's list decide.</summary>
    [Flags]
    public enum MailAuthenticationMethods
    {
        None = 0,
        Plain = 1,
        Login = 2,
        CramMd5 = 4,
    }
}
