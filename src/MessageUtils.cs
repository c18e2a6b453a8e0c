using System.Reflection;

namespace LanvaNo
{
    /// <summary>
    /// What the program tells about itself in its messages.
    /// </summary>
    public static partial class MessageUtils
    {
        /// <summary>The name of the running program.</summary>
        public static string GetApplicationName() => Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>The version of the running program.</summary>
        public static string GetVersion() => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }
}
