using LanvaNo.Types.Mail;
using System.Diagnostics;
using System.IO;

namespace LanvaNo.Controls.Mail
{
    /// <summary>Files on this machine: the temporary folder, writing a file, opening one with its program.</summary>
    public static class PlatformTools
    {
        public static string GetTempDir() => Path.Combine(Path.GetTempPath(), "LanvaNo");

        /// <summary>Starts the file (its program opens it), or a program with the given arguments.</summary>
        public static void OpenFile(string path, string arguments)
        {
            Process.Start(new ProcessStartInfo(path, arguments ?? "") { UseShellExecute = true });
        }

        public static void WriteFile(byte[] data, string path) => File.WriteAllBytes(path, data ?? new byte[0]);

        /// <summary>Writes the attachment's contents, or copies the file it stands for.</summary>
        public static void WriteFile(MailAttachment attachment, string path)
        {
            if (attachment.Data == null && attachment.LocalPath != null)
                File.Copy(attachment.LocalPath, path, true);
            else
                WriteFile(attachment.Data, path);
        }
    }
}
