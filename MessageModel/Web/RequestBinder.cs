using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>Binds a request's parameters to the handler's request object.</summary>
    public static class RequestBinder
    {
        public static T Bind<T>(JToken data) => data.Bind<T>();

        /// <summary>Binds parameters sent as JSON text; dates stay as the text the page sent, as in <see cref="ApiParams.Parse"/>.</summary>
        public static T FromJson<T>(string json)
        {
            using var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.Load(reader).Bind<T>();
        }
    }
}
