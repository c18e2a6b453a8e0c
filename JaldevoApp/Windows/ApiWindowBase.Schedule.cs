using Jaldevo.App.Web;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;

namespace Jaldevo.App.Windows
{
    /// <summary>What the schedule's event editor calls of its base: the UI thread and the page's browser.</summary>
    public abstract partial class ApiWindowBase
    {
        /// <summary>Runs a request's work on the UI thread, where its dialogs can open.</summary>
        protected Task<ApiResult> UiAsync(Func<Task<ApiResult>> work) => Dispatcher.InvokeAsync(work).Task.Unwrap();

        /// <summary>The browser's core, once the browser is ready; before that, null.</summary>
        protected CoreWebView2 WebView => host.Browser.CoreWebView2;
    }
}
