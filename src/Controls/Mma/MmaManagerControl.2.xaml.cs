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
using LanvaNo.ViewModels;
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
            var siteUrl = Jaldevo.Seal.Utility.RuntimeUtil.GetSiteUrl(ProjectSettings);
            var appId = Jaldevo.Seal.Utility.RuntimeUtil.GetAppID(ProjectSettings);
            var url = $"card.html?lastModified={MessageApp.LastModified}&apiUrl={siteUrl}&appId={appId}";

            return $"https://{_webApiDomain}/{url}";
        }
        
        private Dictionary<string, string> GetUrlParams()
        {
            Dictionary<string, string> urlParams = new Dictionary<string, string>();
            // Checked on each call, so the type is "ErrorNotification" whenever any outgoing error
            // message is pending, and "MailRoom" otherwise.
            urlParams.Add("type", ErrorNotificationService.Instance.OutgoingMsgs.Any() ? "ErrorNotification" : "MailRoom");

            return urlParams;
        }

        private void MmaManager_CardLoadingStatusChanged(object sender, LoadingStatus status)
        {
            CrossThread.Run(() =>
            {
                // The status argument is not used; the posted value is read from mmaHandler when
                // the delegate runs, so it can be newer than the status that raised the event.
                PostWebMessage(StringResourceLoader.GetString(53249), mmaHandler.LoadingStatus);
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

        public void PostMessage(string messageType, object data = default)
        {
            CrossThread.Run(() =>
            {
                // If App.Current is null, a null correlation key is passed on.
                MmaManager.PostMessage(this, App.Current?.CorrelationKey, messageType, data);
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

        public override async Task<ApiResult> ExecuteApiRequest(ApiParams param)
        {
            return await PostApplicationApiAsync(param, this);
        }
    }
}
