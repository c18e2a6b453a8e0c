using System;
using System.Threading.Tasks;

namespace Jaldevo.App.Web
{
    /// <summary>
    /// Carries a page's request to a handler and the handler's answer back: the request is
    /// {"id", "action", "data"}; a failure of the handler reaches the page as an error answer.
    /// </summary>
    public static class ApiRequestDispatcher
    {
        public static async Task<string> DispatchAsync(string request, Func<ApiParams, Task<ApiResult>> handler)
        {
            string id = null;
            ApiResult result;
            try
            {
                var apiParams = ApiParams.Parse(request);
                id = apiParams.Id;
                result = await handler(apiParams) ?? ApiResult.Success();
            }
            catch (Exception ex)
            {
                result = ApiResult.Error(ex.Message);
            }
            return result.ToJson(id);
        }
    }
}
