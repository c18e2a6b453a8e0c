using Jaldevo.App.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.Web.Apps.Contacts
{
    /// <summary>How the contact screens read a page's request and a handler's answer.</summary>
    public static class ContactsApiExtensions
    {
        extension(ApiParams param)
        {
            /// <summary>The request's header fields (its "header" object), as text by name.</summary>
            public IReadOnlyDictionary<string, string> Header => ((param.Data as JObject)?["header"] as JObject ?? new JObject()).Properties()
                .ToDictionary(p => p.Name, p => (string)p.Value);
        }

        extension(ApiResult result)
        {
            public object ResultObj => result.Data;
        }

        /// <summary>The named value, or null when there is none.</summary>
        public static string GetString(this IReadOnlyDictionary<string, string> values, string name) => values.TryGetValue(name, out var value) ? value : null;

        public static string Get(this IReadOnlyDictionary<string, string> values, string name) => values.GetString(name);

        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
