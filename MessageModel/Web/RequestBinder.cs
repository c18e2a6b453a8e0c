using Newtonsoft.Json.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>Binds a request's parameters to the handler's request object.</summary>
    public static class RequestBinder
    {
        public static T Bind<T>(JToken data) => data.Bind<T>();

        /// <summary>Binds parameters sent as JSON text.</summary>
        public static T FromJson<T>(string json) => JToken.Parse(json).Bind<T>();
    }
}
