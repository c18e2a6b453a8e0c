using Jaldevo.App.Data;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Controls
{
    /// <summary>Addresses of the server's web pages, and the text of a failed request.</summary>
    public static class WebAccess
    {
        /// <summary>A path of the server's site becomes its address on the profile's server; an absolute address stays.</summary>
        public static Task<string> BuildUrlAsync(string url)
            => Task.FromResult(Uri.TryCreate(url, UriKind.Absolute, out var absolute) ? absolute.ToString()
                : new Uri(new Uri(LanvaNo.Core.UserProfile.Active.ServerHost), url).ToString());

        public static string TransformErrorMessage<T>(Result<T> result) => result.Error;
    }
}
