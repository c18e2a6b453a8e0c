using Jaldevo.App.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Jaldevo.App.Controls
{
    /// <summary>What the schedule tab calls of its base: its page's address, its subscriptions, posts to the page and the UI thread.</summary>
    public abstract partial class BrowserControlBase
    {
        /// <summary>The control's name for its page: the web app that the page belongs to and the page's first id.</summary>
        protected virtual string ControlKey => GetType().Name;

        /// <summary>The web app of the control's page, named by its key.</summary>
        protected WebApp CurrentApp => new WebApp(ControlKey);

        /// <summary>The id that the page is opened with.</summary>
        protected string GetInitId() => ControlKey;

        /// <summary>Hooks the view models' events that the page follows; the control calls it once.</summary>
        protected virtual void InitializeSubscriptions() { }

        /// <summary>Removes what InitializeSubscriptions hooked, once the control's page goes away.</summary>
        protected virtual void ReleaseSubscriptions() { }

        /// <summary>Sends the page an event with its data, as {"event", "data"}.</summary>
        protected void PostMessageToPage(string name, object data)
            => PostMessage(JsonConvert.SerializeObject(new { @event = name, data }));

        /// <summary>Runs the action on the UI thread without waiting for it.</summary>
        protected void InvokeOnUIThread(Action action) => Dispatcher.BeginInvoke(action);

        /// <summary>Runs a request's work on the UI thread, where its dialogs and windows can open.</summary>
        protected Task<ApiResult> RunOnUIThread(Func<Task<ApiResult>> work) => Dispatcher.InvokeAsync(work).Task.Unwrap();

        /// <summary>Asks the user to confirm; true for yes.</summary>
        protected bool ShowConfirmationDialog(string message)
            => Dispatcher.Invoke(() => Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(Window.GetWindow(this), message));
    }

    /// <summary>A web app: a folder of the program's pages, under "WebApp/" of the program's folder.</summary>
    public sealed class WebApp
    {
        public WebApp(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The address of the app's page, relative to the program's folder, with the page's first id and the queries.</summary>
        public string GetPageUrl(WebApp app, string path, string initId, IDictionary<string, string> queries)
        {
            var query = queries.Prepend(new KeyValuePair<string, string>("initId", initId))
                .Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value ?? string.Empty));
            return "WebApp/" + app.Name + "/" + path + "?" + string.Join("&", query);
        }
    }
}
