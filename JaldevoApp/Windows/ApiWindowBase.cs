using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;

namespace Jaldevo.App.Windows
{
    /// <summary>
    /// A window that shows its local page (PageUrl) in WebView2 once shown; the page's requests
    /// reach InvokeApi.
    /// </summary>
    public abstract partial class ApiWindowBase : BaseWindow
    {
        private readonly WebPageHost host;

        protected ApiWindowBase()
        {
            host = new WebPageHost(InvokeApi);
            Content = host.Browser;
            Loaded += async (s, e) =>
            {
                Title = WindowTitle ?? Title;
                await host.Browser.EnsureCoreWebView2Async();
                await InitializeAsync();
                await host.NavigateAsync(PageUrl);
            };
        }

        protected abstract string PageUrl { get; }

        /// <summary>The browser's profile, once the browser is ready.</summary>
        protected CoreWebView2Profile WebViewProfile => host.Browser.CoreWebView2?.Profile;

        /// <summary>Runs once the browser is ready, before the page is shown.</summary>
        protected virtual Task InitializeAsync() => Task.CompletedTask;

        /// <summary>Shows the page afresh.</summary>
        public void Reload() => host.Browser.Reload();

        /// <summary>The window's title, where a window names one.</summary>
        protected virtual string WindowTitle => null;

        /// <summary>What the window shows; by default its page's address.</summary>
        protected virtual string WindowKey => PageUrl;

        /// <summary>Answers a request of the page.</summary>
        public virtual Task<ApiResult> InvokeApi(ApiParams param) => ExecuteAsync(param);

        /// <summary>Answers a request of the page (the name that windows override).</summary>
        public virtual Task<ApiResult> ExecuteAsync(ApiParams param)
            => throw new NotSupportedException($"{GetType().Name} does not handle '{param.Action}'.");

        /// <summary>Sends a message to the page.</summary>
        public void PostMessage(string json) => host.PostMessage(json);
    }
}
