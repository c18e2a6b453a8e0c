namespace Jaldevo.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}
