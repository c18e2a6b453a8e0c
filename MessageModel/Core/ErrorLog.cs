using System;
using System.IO;

namespace LanvaNo.Core
{
    /// <summary>
    /// The program's error log: a text file (error.log) in the active profile's folder.
    /// </summary>
    public class ErrorLog
    {
        private static readonly Lazy<ErrorLog> logger = new Lazy<ErrorLog>(() => new ErrorLog(Path.Combine(UserProfile.Active.Folder, "error.log")));

        private readonly object gate = new object();

        public ErrorLog(string path)
        {
            FilePath = path;
        }

        public static ErrorLog Logger => logger.Value;

        public string FilePath { get; }

        /// <summary>Adds the time, the message and the exception with its stack trace to the log.</summary>
        public void Error(Exception exception, string message)
        {
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {message}{Environment.NewLine}{exception}{Environment.NewLine}");
            }
        }
    }
}
