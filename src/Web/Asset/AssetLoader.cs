using System.Globalization;

namespace LanvaNo.Web.Asset
{
    /// <summary>What the program's pages are shown with.</summary>
    public static class AssetLoader
    {
        /// <summary>The culture of the program's texts, the user's interface culture.</summary>
        public static CultureInfo Culture => CultureInfo.CurrentUICulture;
    }
}
