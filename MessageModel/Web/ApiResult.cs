using Newtonsoft.Json;

namespace Jaldevo.App.Web
{
    /// <summary>
    /// A handler's answer to a page: whether the request succeeded, its data, and on failure the
    /// message. The page receives it as {"id", "result", "data", "message"}.
    /// </summary>
    public partial class ApiResult
    {
        public ApiResult(bool result, object data = null, string message = null)
        {
            Result = result;
            Data = data;
            Message = message;
        }

        /// <summary>A successful answer with the given data.</summary>
        public ApiResult(object data) : this(true, data) { }

        public bool Result { get; }
        public object Data { get; }
        public string Message { get; }

        public static ApiResult Success(object data = null) => new ApiResult(true, data);

        public static ApiResult Ok(object data = null) => Success(data);
        /// <summary>A success that carries the handler's result as its data.</summary>
        public static ApiResult FromResult(object result) => Success(result);

        public static ApiResult Error(string message) => new ApiResult(false, null, message);

        /// <summary>The answer as the page receives it, tagged with the id of its request.</summary>
        public string ToJson(string requestId)
            => JsonConvert.SerializeObject(new { id = requestId, result = Result, data = Data, message = Message });
    }
}
