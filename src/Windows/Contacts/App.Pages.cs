namespace LanvaNo
{
    /// <summary>The program's web apps, each a folder of local pages.</summary>
    public enum AppType
    {
        JS,
    }

    public partial class App
    {
        /// <summary>The path of the web app's pages.</summary>
        public static string GetPageUrl(AppType appType) => "/" + appType.ToString().ToLowerInvariant() + "/";
    }
}
