using Newtonsoft.Json.Linq;

namespace Jaldevo.App.Web
{
    /// <summary>Binds a request's parameters to the handler's request object.</summary>
    public static class RequestBinder
    {
        public static T Bind<T>(JToken data) => data.Bind<T>();
    }
}
