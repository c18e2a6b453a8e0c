using LanvaNo.Types.Option;
using LanvaNo.Windows.Vessel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.Windows.Mma
{
    /// <summary>Where the mail analysis windows' local pages lie: the program's folder.</summary>
    internal static class WebViewApi
    {
        public static string GetBaseUrl() => VirtualHost.BaseUrl;
    }

    /// <summary>The names and values of the pages' query.</summary>
    internal static class QueryParam
    {
        public const string THEME_KEY = "theme";
        public const string THEME_DARK = "dark";
        public const string THEME_LIGHT = "light";
    }

    /// <summary>The program's display settings as the pages need them.</summary>
    internal static class LanvaNoHost
    {
        public static bool IsDarkMode => OptionStore.Load<GeneralOption>("General").IsDarkTheme;
    }

    /// <summary>Builds the addresses of the mail analysis windows' pages.</summary>
    internal static class WebViewWindowDescriptor
    {
        /// <summary>The page that frames a window's page.</summary>
        public static string WindowTemplateUrl => WebViewApi.GetBaseUrl() + "mma/window.html";

        /// <summary>The app's page under the base, with the window's own query and the parameters.</summary>
        public static string BuildAppUrl(string baseUrl, string appPath, string appQuery, Dictionary<string, string> queryParams)
        {
            var query = queryParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)).Prepend(appQuery);
            return baseUrl.TrimEnd('/') + appPath + "?" + string.Join("&", query.Where(part => !string.IsNullOrEmpty(part)));
        }

        /// <summary>The frame page showing the app's page.</summary>
        public static string BuildPageUrl(string templateUrl, string pageUrl) => templateUrl + "?page=" + Uri.EscapeDataString(pageUrl);
    }

    /// <summary>The DWT option page's own requests.</summary>
    internal static class BrMmaDwtOption
    {
        public static class Request
        {
            public const string Close = "close";
        }
    }
}
