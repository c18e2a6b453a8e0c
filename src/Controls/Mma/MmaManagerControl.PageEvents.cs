/*
 * Links the MMA page in the browser control to program events. It builds the page URL, turns
 * loading, card and criteria changes into JSON messages posted to the page, and passes the page's
 * API requests on. Each message is an object with type and data fields, serialized and posted
 * through the dispatcher, so it reaches the browser on the UI thread whichever thread raised the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using Jaldevo.App.Controls;
using LanvaNo.Core;
using LanvaNo.ViewModel.Card;
using Newtonsoft.Json;
using Jaldevo.Types;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {

        public event EventHandler<(TonnageItem Tonnage, bool IsNoPosition)> NewVesselButtonClicked;
        public event EventHandler<(CardMailInfo, CardContactInfo, ICardItem)> ReplyToCardContactClicked;
        public event EventHandler<CardContactInfo> SaveToAddressBookButtonClicked;

        private string BuildPageUrl()
        {
            var siteUrl = UserProfile.Active.ServerHost;
            var appId = GetInitId();
            // The query carries the assembly file's last write time in ticks, so the URL changes
            // whenever that file changes. The server host is escaped because it is placed inside a
            // query value.
            var url = $"card.html?lastModified={System.IO.File.GetLastWriteTimeUtc(typeof(MmaManagerControl).Assembly.Location).Ticks}&apiUrl={Uri.EscapeDataString(siteUrl)}&appId={appId}";

            return LanvaNo.Windows.Mma.WebViewApi.GetBaseUrl() + "mma/" + url;
        }
        
        private void MmaManager_CardLoadingStatusChanged(object sender, LoadingStatus status)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The status argument is not used; the posted value is read from mmaHandler when
                // the delegate runs, so it can be newer than the status that raised the event.
                PostMessage(StringResourceLoader.GetString(53249), mmaHandler.LoadingStatus);
            });
        }

        private void MmaManager_CardCreated(object sender, CardCreatedEventArgs e)
        {
            // A new card reloads the whole page, while price and criteria changes only ask for
            // "refreshCard".
            PostMessage("refreshPage");
        }

        private void ViewModel_BunkerPricesChanged()
        {
            PostMessage("refreshCard");
        }

        /// <summary>
        /// data defaults to null and is serialized as a null field, so PostMessage("refreshCard")
        /// posts {"type":"refreshCard","data":null}.
        /// </summary>
        public void PostMessage(string messageType, object data = default)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The base. prefix is required here: an unqualified call with one string would
                // bind to this method, because C# prefers methods of the more derived class.
                base.PostMessage(JsonConvert.SerializeObject(new { type = messageType, data }));
            });
        }

        private void ViewModel_TonnageThreadCriteriaChanged(object sender, EventArgs e)
        {
            PostMessage("refreshCard");
        }

        public void RefreshCards()
        {
            PostMessage("refreshPage");
        }

        /// <summary>
        /// Passes the page's request to PostApplicationApiAsync, with this control as the host.
        /// </summary>
        public override async Task<ApiResult> ExecuteApiRequest(ApiParams param)
        {
            return await PostApplicationApiAsync(param, this);
        }
    }
}
