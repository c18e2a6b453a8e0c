using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.Windows.Vessel
{
    /// <summary>The program's page address: the folder of the program, where its local pages lie.</summary>
    internal static class VirtualHost
    {
        public static string BaseUrl => new Uri(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).AbsoluteUri;
    }

    /// <summary>Builds the addresses of the vessel windows' pages.</summary>
    internal static class UrlHelper
    {
        /// <summary>The page's view: the name of the window that shows it.</summary>
        public static string Action(object window) => window.GetType().Name;

        /// <summary>Sets the parameter, or leaves it out when the value is empty.</summary>
        public static void SetOrRemove(Dictionary<string, string> parameters, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                parameters.Remove(name);
            else
                parameters[name] = value;
        }

        /// <summary>The page's address under the base with the view and the parameters as its query.</summary>
        public static string Query(string baseUri, string relativePath, string action, Dictionary<string, string> parameters)
        {
            return baseUri + relativePath + ".html?" + Jaldevo.App.Web.PageAddress.Query(parameters.Prepend(new KeyValuePair<string, string>("action", action)));
        }

        /// <summary>The address moved into the named pages folder of the program's folder.</summary>
        public static string PageUrl(string folder, string url)
            => url.StartsWith(VirtualHost.BaseUrl, StringComparison.Ordinal) ? VirtualHost.BaseUrl + folder + "/" + url.Substring(VirtualHost.BaseUrl.Length) : url;
    }
}
