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

namespace LanvaNo.Windows.Mma
{
    using LanvaNo.Core;

    /// <summary>Where the mail analysis' web apps lie, and the name of the host mode in their query.</summary>
    internal class WebUrlOption
    {
        public static WebUrlOption Instance { get; } = new WebUrlOption();

        public string BaseUrl => LanvaNo.Windows.Mma.WebViewApi.GetBaseUrl();

        public static class UrlParams
        {
            public const string Host = "host";
            public const string Local = "local";
            public const string Remote = "remote";
            public const string CardType = "cardType";
            public const string CardId = "cardId";
        }
    }

    /// <summary>The mail analysis' web apps, by their page files (the browser shows a local file without .html as text).</summary>
    internal static class AisNodePackages
    {
        public static class AisFullMap
        {
            public const string Host = "mma/ais-full-map.html";
        }
    }

    internal static class AppPackages
    {
        public static class MmaManager
        {
            public const string Host = "mma/manager.html";
        }
    }

    /// <summary>Whether the program's server runs on this machine.</summary>
    internal static class AppStateHandler
    {
        public static class ConnectState
        {
            public static bool IsLocalConnected() => Uri.TryCreate(UserProfile.Active.ServerHost, UriKind.Absolute, out var uri) && uri.IsLoopback;
        }
    }

    internal static class PageUrlBuilder
    {
        /// <summary>The app's page with the window's key and the query.</summary>
        public static string Build(WebUrlOption host, string appName, string appKey, System.Collections.Generic.Dictionary<string, string> query)
        {
            query["windowId"] = appKey;
            return LanvaNo.Windows.Mma.WebViewWindowDescriptor.BuildAppUrl(host.BaseUrl, "/" + appName, null, query);
        }
    }
}

namespace LanvaNo.Constants
{
    /// <summary>The mail analysis windows' own page requests.</summary>
    internal static class Command
    {
        public const string LoadAisFullMapFilter = "loadAisFullMapFilter";
        public const string MatchingCardReady = "matchingCardReady";
        public const string ToEstimator = "toEstimator";
        public const string ToDistance = "toDistance";
    }

    internal static class MmaApiParamsExtensions
    {
        /// <summary>The request's action.</summary>
        public static string Command(this Jaldevo.App.Web.ApiParams param) => param.Action;
    }
}

namespace LanvaNo.Windows.Mma
{
    /// <summary>The tonnage-to-vessel page's own requests.</summary>
    internal static class BrMmaTonnageToVessel
    {
        public static class Request
        {
            public const string GetInitialData = "getInitialData";
        }
    }

    internal static class MmaApiResultExtensions
    {
        /// <summary>The data as the page's successful answer.</summary>
        public static Jaldevo.App.Web.ApiResult ToApiResult(this object data) => Jaldevo.App.Web.ApiResult.Success(data);
    }
}
