namespace Jaldevo.App.Web
{
    public partial class ApiResult
    {
        /// <summary>A success with no data, as the comment page's requests answer (OK).</summary>
        public static ApiResult NoResult => OK;
    }
}
