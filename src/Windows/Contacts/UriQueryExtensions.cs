using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.Windows.Contacts
{
    public static class UriQueryExtensions
    {
        public static string BuildUrlQueryString(this UriBuilder builder, Dictionary<string, string> values) => ToQueryString(values);

        /// <summary>The values as a URL query (name=value joined by &amp;), each part escaped.</summary>
        public static string ToQueryString(IEnumerable<KeyValuePair<string, string>> values)
            => string.Join("&", values.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));
    }
}
