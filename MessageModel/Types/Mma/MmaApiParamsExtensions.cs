using LanvaNo.Types;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Jaldevo.App.Web
{
    /// <summary>The forms in which the mail analysis page's handlers read a request and build an answer.</summary>
    public static class MmaApiParamsExtensions
    {
        /// <summary>The options of the page's client: the signed-in user.</summary>
        public static T GetClientOption<T>(this ApiParams p) where T : MessageClientOptionObj, new()
            => new T { VC_USERID = MessageCore.User.Current?.UserLoginID };

        /// <summary>The named parameter as a T, or the given default when the request has none.</summary>
        public static T GetParam<T>(this ApiParams p, string name, T defaultValue)
        {
            var value = (p.Data as JObject)?[name];
            return value == null || value.Type == JTokenType.Null ? defaultValue : value.Bind<T>();
        }

        /// <summary>The first parameter, where the page sends a list, else the parameter object, as a T.</summary>
        public static T ParseFirstParameter<T>(this ApiParams p)
            => (p.Data is JArray list ? list.First : p.Data) is JToken first && first.Type != JTokenType.Null ? first.Bind<T>() : default;

        /// <summary>The JSON as a T.</summary>
        public static T To<T>(this JToken data) => data.Bind<T>();

        /// <summary>The page's search text with its spaces made single; null reads as empty.</summary>
        public static string ToKeywordText(this string keywords)
            => string.Join(" ", (keywords ?? string.Empty).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));

        /// <summary>The words of a search, each of which a card must hold.</summary>
        public static string[] ToSearchExpression(this string keywordText)
            => keywordText.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);

        /// <summary>An answer's named value: the answer's data is a set of named values.</summary>
        public static ApiResult SetData(this ApiResult result, string name, object value)
        {
            ((IDictionary<string, object>)result.Data)[name] = value;
            return result;
        }
    }
}
