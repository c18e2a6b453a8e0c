using System;
using System.IO;

namespace LanvaNo.ViewModel.WebApps
{
    /// <summary>What the program's web pages are opened with: where they lie and the names of their queries.</summary>
    public static class WebAppsManagerVM
    {
        /// <summary>The program's folder as an address; the pages lie under it.</summary>
        public static string VirtualHostName => new Uri(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).AbsoluteUri;

        public const string ThemeQuery = "theme";
        public const string CacheBustQuery = "v";
        public const string DarkThemeValue = "dark";
        public const string LightThemeValue = "light";
    }
}
