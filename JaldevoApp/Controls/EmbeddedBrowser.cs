using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The browser a control shows its page in (WebView2): its zoom, its developer tools, and the
    /// navigations and new windows that the page asks for.
    /// </summary>
    public sealed class EmbeddedBrowser
    {
        private readonly WebView2 browser;

        internal EmbeddedBrowser(WebView2 browser)
        {
            this.browser = browser;
            browser.ZoomFactorChanged += (s, e) => ZoomFactorChanged?.Invoke(this, e);
            browser.CoreWebView2InitializationCompleted += (s, e) =>
            {
                if (!e.IsSuccess) return;
                browser.CoreWebView2.NewWindowRequested += (_, args) =>
                {
                    var request = new NewWindowRequestedEventArgs(args.Uri);
                    NewWindowRequested?.Invoke(this, request);
                    args.Handled = request.Cancel;
                };
            };
            browser.NavigationStarting += (s, args) =>
            {
                var request = new NavigationStartingEventArgs(args.Uri);
                NavigationStarting?.Invoke(this, request);
                args.Cancel = request.Cancel;
            };
        }

        public double ZoomFactor => browser.ZoomFactor;

        public event EventHandler ZoomFactorChanged;

        public event EventHandler<NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<NewWindowRequestedEventArgs> NewWindowRequested;

        public void SetZoomFactor(double factor) => browser.ZoomFactor = factor;

        public void OpenDevToolsWindow() => browser.CoreWebView2?.OpenDevToolsWindow();
    }

    /// <summary>A navigation that the page starts; Cancel keeps the browser where it is.</summary>
    public class NavigationStartingEventArgs : EventArgs
    {
        public NavigationStartingEventArgs(string uri) => Uri = uri;

        public string Uri { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>A new window that the page asks for; Cancel opens none in the browser.</summary>
    public class NewWindowRequestedEventArgs : EventArgs
    {
        public NewWindowRequestedEventArgs(string uri) => Uri = uri;

        public string Uri { get; }

        public bool Cancel { get; set; }
    }
}
