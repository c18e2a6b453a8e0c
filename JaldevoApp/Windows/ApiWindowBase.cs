using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using System;
using System.Threading.Tasks;

namespace Jaldevo.App.Windows
{
    /// <summary>
    /// A window that shows its local page (PageUrl) in WebView2 once shown; the page's requests
    /// reach InvokeApi.
    /// </summary>
    public abstract class ApiWindowBase : BaseWindow
    {
        private readonly WebPageHost host;

        protected ApiWindowBase()
        {
            host = new WebPageHost(InvokeApi);
            Content = host.Browser;
            Loaded += async (s, e) => await host.NavigateAsync(PageUrl);
        }

        protected abstract string PageUrl { get; }

        /// <summary>Answers a request of the page.</summary>
        public virtual Task<ApiResult> InvokeApi(ApiParams param)
            => throw new NotSupportedException($"{GetType().Name} does not handle '{param.Action}'.");

        /// <summary>Sends a message to the page.</summary>
        public void PostMessage(string json) => host.PostMessage(json);
    }
}
