namespace Jaldevo.App.Web
{
    public partial class ApiResult
    {
        /// <summary>A handler's plain yes or no (the MMA tab's card commands) as its answer.</summary>
        public static implicit operator ApiResult(bool result) => new ApiResult(result);
    }
}
