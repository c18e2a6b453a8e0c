using Jaldevo.App.Web;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// A control that shows its local page (PageUrl) in WebView2 once loaded; the page's requests
    /// reach Run.
    /// </summary>
    public abstract class BrowserControlBase : UserControl
    {
        private readonly WebPageHost host;

        protected BrowserControlBase()
        {
            host = new WebPageHost(Run);
            Content = host.Browser;
            Loaded += async (s, e) => await host.NavigateAsync(PageUrl);
        }

        protected abstract string PageUrl { get; }

        /// <summary>Answers a request of the page.</summary>
        public virtual Task<ApiResult> Run(ApiParams param)
            => throw new NotSupportedException($"{GetType().Name} does not handle '{param.Action}'.");

        /// <summary>Sends a message to the page.</summary>
        public void PostMessage(string json) => host.PostMessage(json);
    }
}
