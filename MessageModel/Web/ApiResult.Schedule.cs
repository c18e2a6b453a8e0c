namespace Jaldevo.App.Web
{
    /// <summary>The plain success that the schedule's windows make.</summary>
    public partial class ApiResult
    {
        public ApiResult() : this(true) { }
    }
}
