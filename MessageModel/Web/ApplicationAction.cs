namespace Jaldevo.App.Web
{
    /// <summary>The actions that every page's handler understands.</summary>
    public static class ApplicationAction
    {
        public const string Get = "get";
        public const string Refresh = "refresh";
        public const string Delete = "delete";
        public const string Update = "update";
    }
}
