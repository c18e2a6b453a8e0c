using System.IO;

namespace LanvaNo.Core
{
    public static class quUtils
    {
        /// <summary>The program's folder for temporary files (created when missing).</summary>
        public static string AppGetTemporaryFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "LanvaNo")).FullName;
        }
    }
}
