using System;
using System.Globalization;
using System.IO;
using LanvaNo.Core;
using LanvaNo.Types.Mail;

// The plainest members that AvatarImage calls by these names (README: proxy helpers).

internal static class SelfHolder063
{
    /// <summary>True for a group mailbox, which has an avatar of its own.</summary>
    public static bool aitk(MailAccount account) => account.IsGroupMailBox();
}

internal static class AccountEmailReader
{
    public static string abag(MailAccount account) => account.EmailAddress;
}

internal static class SelfHolder069
{
    public static MailAccountType aitw(MailAccount account) => account.Type;
}

internal static class SelfHolder046
{
    /// <summary>The host part of an address (after its last '@'), or null for no address.</summary>
    public static string aisc(string email) => email?.Substring(email.LastIndexOf('@') + 1);
}

internal static class HostNormalizer
{
    /// <summary>The host in its ASCII form; an empty, null or invalid host throws ArgumentException.</summary>
    public static string wfm(string host) => new IdnMapping().GetAscii(host);
}

internal static class FileNameSanitizer
{
    public static string aczk(string name) => LanvaNo.Windows.Card.FileNameSanitizer.Sanitize(name);
}

internal static class ErrorReporter
{
    /// <summary>Writes the exception to the program's error log.</summary>
    public static void vro(Exception exception, string source, string message) => ErrorLog.Logger.Error(exception, source + " " + message);
}

internal static class SelfHolder073
{
    /// <summary>The program's local data folder, made first when asked to.</summary>
    public static string aiue(bool create)
    {
        var folder = LanvaNo.Windows.Mma.Folder.Local;
        if (create)
        {
            Directory.CreateDirectory(folder);
        }
        return folder;
    }
}

internal static class TimeSpanProvider
{
    public static TimeSpan xeo(double seconds) => TimeSpan.FromSeconds(seconds);
}
