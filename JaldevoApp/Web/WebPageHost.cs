using Jaldevo.App.Web;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// Shows a local page in WebView2 and carries the page's requests to a handler, whose answers
    /// go back to the page as messages.
    /// </summary>
    internal sealed class WebPageHost
    {
        private readonly Func<ApiParams, Task<ApiResult>> handler;

        public WebPageHost(Func<ApiParams, Task<ApiResult>> handler)
        {
            this.handler = handler;
            Browser.WebMessageReceived += Browser_WebMessageReceived;
        }

        public WebView2 Browser { get; } = new WebView2();

        public async Task NavigateAsync(string url)
        {
            await Browser.EnsureCoreWebView2Async();
            // Pages addressed at http://localhost/… (the contact windows' view/) are the pages folder's files.
            Browser.CoreWebView2.SetVirtualHostNameToFolderMapping("localhost", Path.Combine(AppContext.BaseDirectory, "WebApp"), CoreWebView2HostResourceAccessKind.Allow);
            Browser.CoreWebView2.Navigate(url);
        }

        /// <summary>Sends a message to the page, a JSON text.</summary>
        public void PostMessage(string json) => Browser.CoreWebView2?.PostWebMessageAsJson(json);

        /// <summary>
        /// WebView2 runs no nested message loop inside its events (a dialog that a handler opens there
        /// would hang): the request is handled on the UI thread once the event has returned.
        /// </summary>
        private void Browser_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var request = e.WebMessageAsJson;
            SynchronizationContext.Current.Post(async _ => PostMessage(await ApiRequestDispatcher.DispatchAsync(request, handler)), null);
        }
    }
}
