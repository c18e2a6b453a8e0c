using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>
    /// A page's request: its action and its parameters, the JSON object that the page sent.
    /// </summary>
    public partial class ApiParams
    {
        public ApiParams(string action, JToken data, string id = null)
        {
            Action = action;
            Data = data ?? new JObject();
            Id = id;
        }

        /// <summary>A copy of the request.</summary>
        public ApiParams(ApiParams other) : this(other.Action, other.Data.DeepClone(), other.Id) { }

        /// <summary>The page's tag for the request, which its answer carries back.</summary>
        public string Id { get; }

        public string Action { get; }

        public JToken Data { get; }

        /// <summary>The parameters as JSON text.</summary>
        public string Body => Data.ToString(Formatting.None);

        /// <summary>
        /// Reads a request of the form {"id": "...", "action": "...", "data": {...}}; text that is not such an
        /// object is refused.
        /// </summary>
        public static ApiParams Parse(string request)
        {
            JObject json;
            try
            {
                // Dates stay as the text the page sent: the handlers read them in their own formats.
                using var reader = new JsonTextReader(new System.IO.StringReader(request)) { DateParseHandling = DateParseHandling.None };
                json = JObject.Load(reader);
            }
            catch (JsonException ex)
            {
                throw new ApiParamsException("The request is not a JSON object: " + ex.Message);
            }
            return new ApiParams((string)json["action"], json["data"], (string)json["id"]);
        }

        /// <summary>The named parameter as a T; a missing parameter or one that does not fit is refused.</summary>
        public T GetValue<T>(string name)
        {
            var value = (Data as JObject)?[name];
            if (value == null)
                throw new ApiParamsException($"The request has no parameter '{name}'.");
            return value.Bind<T>();
        }

        /// <summary>The whole parameter object as a T; parameters that do not fit are refused.</summary>
        public T ReadJson<T>() => Data.Bind<T>();

        /// <summary>The whole parameter object as a T, as ReadJson.</summary>
        public T To<T>() => Data.Bind<T>();

        /// <summary>The parameters that are plain values, as text by name; a missing name is refused.</summary>
        public IReadOnlyDictionary<string, string> Params => (Data as JObject ?? new JObject()).Properties()
            .Where(p => p.Value is JValue).ToDictionary(p => p.Name, p => (string)p.Value);

        /// <summary>True when the named parameter is the given text.</summary>
        public bool Is(string name, string value) => (string)(Data as JObject)?[name] == value;
    }

    public class ApiParamsException : Exception
    {
        public ApiParamsException(string message) : base(message) { }
    }

    public static class ApiParamsExtensions
    {
        /// <summary>The whole parameter object as a T; parameters that do not fit are refused.</summary>
        public static T GetValue<T>(this JToken data) => data.Bind<T>();

        internal static T Bind<T>(this JToken data)
        {
            try
            {
                return data.ToObject<T>();
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException || ex is InvalidCastException)
            {
                throw new ApiParamsException($"The request's parameters do not fit {typeof(T).Name}: {ex.Message}");
            }
        }
    }
}
