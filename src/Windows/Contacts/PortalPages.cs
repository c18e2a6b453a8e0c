using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>The portal's page segments: the part of a page's path that names its area.</summary>
    public static class PortalSegments
    {
        public const string Message = "message";
    }

    /// <summary>The web apps whose pages ship in the program's folder.</summary>
    public static class PortalApps
    {
        public const string Message = "html";
    }

    public static class WebUriExtensions
    {
        /// <summary>The page's path under its segment, with the app that asks for it and the query.</summary>
        public static string BuildWebUri(string segment, string url, string appName, Dictionary<string, string> query)
        {
            return segment + "/" + url + "?" + global::LanvaNo.Windows.Contacts.UriQueryExtensions.ToQueryString(new[] { new KeyValuePair<string, string>("app", appName) }.Concat(query));
        }

        /// <summary>The page's address in the web app's folder of the program.</summary>
        public static string BuildStandaloneWebUri(string app, string relativeUri)
            => new Uri(new Uri(AppContext.BaseDirectory), app + "/" + relativeUri).AbsoluteUri;
    }
}

namespace Jaldevo.App
{
    public static class WindowsUITheme
    {
        /// <summary>Whether the pages show dark; they follow the system's high-contrast setting, as the program's other pages do.</summary>
        public static bool IsDark => System.Windows.SystemParameters.HighContrast;
    }
}
