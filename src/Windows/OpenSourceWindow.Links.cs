using System.Diagnostics;

namespace LanvaNo.Windows
{
    public partial class OpenSourceWindow
    {
        /// <summary>Opens an address or a file with the program that the system gives it.</summary>
        private static void OpenLink(string link) => Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
    }
}

namespace LanvaNo.Common
{
    public static class FileIO
    {
        public static void WriteAllText(string path, string text) => System.IO.File.WriteAllText(path, text);
    }
}
