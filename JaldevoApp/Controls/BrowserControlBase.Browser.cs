using System;

namespace Jaldevo.App.Controls
{
    /// <summary>What the message view calls of its base: the page's key, the browser, the page's folder and the scripts it runs.</summary>
    public abstract partial class BrowserControlBase
    {
        private EmbeddedBrowser embeddedBrowser;

        /// <summary>The address that the control's page is opened at.</summary>
        protected virtual string PageKey => PageUrl;

        /// <summary>The browser that shows the page.</summary>
        protected EmbeddedBrowser EmbeddedBrowserControl => embeddedBrowser ??= new EmbeddedBrowser(host.Browser);

        /// <summary>The folder of the program's pages.</summary>
        protected string BrowserRootPath => Jaldevo.App.Web.PageAddress.Folder;

        /// <summary>Sets the browser up once its page host is ready.</summary>
        protected virtual void InitializeBrowser() { }

        /// <summary>Takes back what InitializeBrowser set, once the control goes away.</summary>
        protected virtual void ConfigureBrowserEvents() { }

        /// <summary>Asks the page to run one of its requests, with its data.</summary>
        protected void ExecuteGenericScript(string request, object data = null) => PostMessageToPage(request, data);
    }
}
