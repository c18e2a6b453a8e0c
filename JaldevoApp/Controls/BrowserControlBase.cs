using Jaldevo.App.Web;
using Microsoft.Web.WebView2.Core;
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
    public abstract partial class BrowserControlBase : UserControl
    {
        private readonly WebPageHost host;

        protected BrowserControlBase()
        {
            host = new WebPageHost(Run);
            Content = host.Browser;
            Loaded += async (s, e) =>
            {
                SubscribeCardEvents();
                SubscribeToPathChanges();
                // A control loaded again (a tab shown again) keeps its page while its content is the same.
                var key = ContentKey;
                if (key != shownKey || WebView == null)
                {
                    shownKey = key;
                    await host.NavigateAsync(PageUrl);
                }
            };
            Unloaded += (s, e) =>
            {
                DetachCardEvents();
                UnsubscribeFromPathChanges();
            };
        }

        private string shownKey;

        protected abstract string PageUrl { get; }

        /// <summary>What the page shows; the page is shown afresh when it changes.</summary>
        protected virtual string ContentKey => PageUrl;

        /// <summary>The page's script, relative to the program's pages, where a control names one.</summary>
        protected virtual string VuePageRelativePath => string.Empty;

        /// <summary>The browser's core, once the browser is ready.</summary>
        protected CoreWebView2 WebView => host.Browser.CoreWebView2;

        /// <summary>Subscribes to the card manager's events while the control is loaded.</summary>
        protected virtual void SubscribeCardEvents() { }

        /// <summary>Removes what SubscribeCardEvents added, once the control is unloaded.</summary>
        protected virtual void DetachCardEvents() { }

        /// <summary>Subscribes to changes of the data's paths while the control is loaded.</summary>
        protected virtual void SubscribeToPathChanges() { }

        protected virtual void UnsubscribeFromPathChanges() { }

        /// <summary>Answers a request of the page.</summary>
        public virtual Task<ApiResult> Run(ApiParams param) => InvokeApiAsync(param);

        /// <summary>Answers a request of the page (the name that controls override).</summary>
        public virtual Task<ApiResult> InvokeApiAsync(ApiParams param) => DispatchAsync(param);

        public virtual Task<ApiResult> DispatchAsync(ApiParams param)
            => throw new NotSupportedException($"{GetType().Name} does not handle '{param.Action}'.");

        /// <summary>Sends a message to the page.</summary>
        public void PostMessage(string json) => host.PostMessage(json);
    }
}
