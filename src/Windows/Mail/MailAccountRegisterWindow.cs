/*
 * Mail account registration window that builds a view model, optionally seeded with an account to
 * reconnect, and a handler that gets the first chance at each request from the web page; requests
 * the handler does not claim go to the base window commands. On render it installs a web UI tied
 * to this window as the current one, and on close it detaches the handler and clears that web UI.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Mail;
using Jaldevo.App.Web;
using LanvaNo.Models.Mail;
using LanvaNo.Types.Mail;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// Mail account registration window
    /// </summary>
    public partial class MailAccountRegisterWindow : MailAccountRegisterAppWindow
    {
        /* properties */
        public MailAccount MailAccount => viewModel.MailAccount;

        /* methods - constructors & initializers */
        public MailAccountRegisterWindow(MailAccount reconnectAccount = null)
            : base(null)
        {
            viewModel = new MailAccountRegModel(CultureProvider.GetCurrent());
            // When an account is passed, the view model starts from that account instead of a
            // blank one.
            if (reconnectAccount != null)
                viewModel.InitializeMailAccount(reconnectAccount);

            handler = new MailAccountRegHandler(viewModel, this, new DownloadMailsWaitCachedHandler(this));
            Height = ConstantProvider.GetDouble(40);
            Width = ConstantProvider.GetDouble(39);
            Title = StringResourceLoader.GetString(18238);
        }

        /* methds - overrides */
        protected override void OnContentRendered(EventArgs e)
        {
            var webUi = new WebView2CustomWebUi();
            webUi.MessageEventHandler(StringResourceLoader.GetString(17626));
            webUi.SetParentWindow(this);
            // The web UI is made current before base.OnContentRendered runs, so it is already in
            // place when the base class starts its display timeout.
            WebView2CustomWebUi.Current = webUi;
            base.OnContentRendered(e);
        }

        public override Task<ApiResult> HandleApiRequest(ApiParams param)
        {
            // The handler's RunWindowMethod decides whether it claims this request; only unclaimed
            // requests reach the base dispatcher.
            if (handler.RunWindowMethod(param))
                return handler.RunWindowHandlerMethod(param);
            else
                return base.RunWindowMethod(param);
        }

        protected override void OnClosed(EventArgs e)
        {
            handler.RemoveEventHandler();
            // Clearing the current web UI keeps the closed window from being reached through it.
            WebView2CustomWebUi.Current = null;
            base.OnClosed(e);
        }
    }
}
