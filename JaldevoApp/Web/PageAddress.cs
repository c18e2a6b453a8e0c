using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>The program's local pages: the folder beside the program that holds them, and the query of a page's address.</summary>
    public static class PageAddress
    {
        /// <summary>The pages folder ("WebApp" beside the program) as an address that ends in "/".</summary>
        public static string Folder => new Uri(Path.Combine(AppContext.BaseDirectory, "WebApp") + Path.DirectorySeparatorChar).AbsoluteUri;

        /// <summary>"name=value&amp;…", each name and value escaped.</summary>
        public static string Query(IEnumerable<KeyValuePair<string, string>> parameters)
            => string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
    }
}
