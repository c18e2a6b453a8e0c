using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.ViewModel
{
    public enum StartArgumentKind { None, MailFile, ProjectMailFile, MailTo, Webcal, SignInToken }

    /// <summary>
    /// What the program's command line names for the main window to open: a mail file (.eml), a
    /// project mail file (.neml), a mailto: link or a webcal: calendar feed; or, for the sign-in
    /// window, a single sign-on's token (sso:TOKEN).
    /// </summary>
    public class StartArgument
    {
        public StartArgument(StartArgumentKind kind, string value)
        {
            Kind = kind;
            Value = value;
        }

        public StartArgumentKind Kind { get; }

        /// <summary>The file's path, the link, or the feed's address to fetch (https for webcal).</summary>
        public string Value { get; }

        /// <summary>The first argument that names something to open; None when there is none.</summary>
        public static StartArgument Parse(IEnumerable<string> args)
        {
            foreach (var arg in (args ?? Enumerable.Empty<string>()).Select(a => a?.Trim().Trim('"')).Where(a => !string.IsNullOrEmpty(a)))
            {
                if (arg.StartsWith("sso:", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.SignInToken, arg.Substring("sso:".Length));
                if (arg.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.MailTo, arg);
                if (arg.StartsWith("webcal://", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.Webcal, "https://" + arg.Substring("webcal://".Length));
                if (arg.StartsWith("webcal:", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.Webcal, "https://" + arg.Substring("webcal:".Length).TrimStart('/'));
                var extension = Path.GetExtension(arg);
                if (extension.Equals(".eml", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.MailFile, Path.GetFullPath(arg));
                if (extension.Equals(".neml", StringComparison.OrdinalIgnoreCase))
                    return new StartArgument(StartArgumentKind.ProjectMailFile, Path.GetFullPath(arg));
            }
            return new StartArgument(StartArgumentKind.None, null);
        }
    }
}
