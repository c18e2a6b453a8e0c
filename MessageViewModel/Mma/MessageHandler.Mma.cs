using System.Globalization;

public static partial class MessageHandler
{
    /// <summary>The key that a window's page carries back in its requests: the window's id.</summary>
    public static string BuildAppKeyString(object window) => window.GetHashCode().ToString(CultureInfo.InvariantCulture);
}
