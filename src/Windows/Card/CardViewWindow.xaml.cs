/*
 * Shows a card item in a hosted web page and answers commands that page sends back. BuildPageUrl
 * points the page at the item by its numeric id and picks a theme, and onJsMessage routes each
 * command by its commandType. Item-data commands return the handler's data for the current item.
 * The copy and close commands hand window work to the dispatcher and reply Ok right away.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Windows;
using LanvaNo.Handlers.Card;

namespace LanvaNo.Windows.Card
{
    public partial class CardViewWindow
    {
        /// <summary>
        /// Uses the runtime type name, so a subclass reports its own class name rather than
        /// CardViewWindow.
        /// </summary>
        protected override string crossDomainAction
        {
            get
            {
                return GetType().Name;
            }
        }

        private string BuildPageUrl()
        {
            var root = AppInfo.WebRoot;
            var path = "message.card.view.html";
            var appName = crossDomainAction;
            var query = new Dictionary<string, string>();
            // Only the 默认皮肤 theme maps to "default"; every other current theme is sent as "dark".
            query["theme"] = Jaldevo.App.XTheme.CurrentTheme == Jaldevo.App.XTheme.默认皮肤 ? "default" : "dark";
            query["itemId"] = Uri.EscapeDataString(cardHandler.GetItemNumId(item).ToString());
            var src = ApiUtil.BuildUrl(root, path, appName, query);
            return HtmlUtil.GetPageUrl("message", src);
        }

        public static void OpenWithItem(ICardItem item, CardMailInfo mailInfo = null, Window owner = null)
        {
            // Opened with Show, so the call returns without waiting for the window to close.
            System.Windows.Window window = new CardViewWindow(item, mailInfo, owner);
            window.Show();
        }

        public override System.Threading.Tasks.Task<ApiResult> onJsMessage(ApiParams param)
        {
            string commandType = param.data.GetString("commandType");
            switch (commandType)
            {
                // These four command names are aliases that all return the same item data.
                case "getItem":
                case "getCardItem":
                case "getItemInfo":
                case "getItemDetail":
                    return System.Threading.Tasks.Task.FromResult(ApiResult.FromData(cardHandler.GetItemData(item)));
                case "copyToCardManager": return System.Threading.Tasks.Task.FromResult(CopyToCardManager(param));
                case "closeViewWindow": return System.Threading.Tasks.Task.FromResult(CloseViewWindow(param));
            }
            // An unknown or absent commandType throws instead of returning an error result.
            throw new InvalidOperationException();
        }


        private ApiResult CopyToCardManager(ApiParams param)
        {
            DispatcherTask.Invoke(() =>
            {
                // The new manager window gets this window's parent as its owner, since this window
                // is closed right after it opens.
                var owner = this.GetParentWindow();
                CardManagerWindow.OpenWithItem(item, mailInfo, true, owner);
                WindowUtil.TryClose(this);
            });
            // Ok is returned without checking whether the open or close succeeded.
            return ApiResult.Ok;
        }

        private ApiResult CloseViewWindow(ApiParams param)
        {
            DispatcherTask.Invoke(() =>
            {
                WindowUtil.TryClose(this);
            });
            return ApiResult.Ok;
        }
    }
}
