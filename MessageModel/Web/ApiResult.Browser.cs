namespace Jaldevo.App.Web
{
    public partial class ApiResult
    {
        /// <summary>A success with no data, for requests that the page only sends.</summary>
        public static ApiResult OK { get; } = Success();
    }

    public partial class ApiParams
    {
        /// <summary>The whole parameter object as a T, as ReadJson.</summary>
        public T Deserialize<T>() => ReadJson<T>();
    }
}
