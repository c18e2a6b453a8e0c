namespace Jaldevo.App.Web
{
    /// <summary>The answers that the schedule's windows make: a plain success, and a success with its data.</summary>
    public partial class ApiResult
    {
        public ApiResult() : this(true) { }

        public ApiResult(object data) : this(true, data) { }
    }
}
