/*
 * Relays manager and view-model events to the hosted web page as named messages. Each goes through
 * PostMessage, which queues SendMessage via MahjMainWindowBase.BeginInvokeAsync, so the handlers
 * can fire from any thread.
 */
using System;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : WebView2ControlBase, IPageViewModelHost
    {
        /// <summary>
        /// Carries a vessel item and a flag; nothing in this part raises it.
        /// </summary>
        public event EventHandler<ValueTuple<TonnageItem, bool>> NewVesselButtonClicked;

        public event EventHandler<ValueTuple<CardMailInfo, CardContactInfo, ICardItem>> ReplyToCardContactClicked;

        public event EventHandler<CardContactInfo> SaveToAddressBookButtonClicked;

        private void MmaManager_CardLoadingStatusChanged(object sender, LoadingStatus status)
        {
            // Queued through BeginInvokeAsync, then sends the status text from
            // GetStatusStringMethod through the base class's PostMessage rather than this class's.
            MahjMainWindowBase.BeginInvokeAsync(new Action(delegate
            {
                base.PostMessage("cards_loading_changed", MmaHandlerMethods.GetStatusStringMethod(status));
            }));
        }

        private void MmaManager_CardCreated(object sender, ICardItem e)
        {
            this.PostMessage("card_created", null);
        }

        private void ViewModel_BunkerPricesChanged()
        {
            this.PostMessage("bunker_prices_changed", null);
        }

        private void ViewModel_TonnageThreadCriteriaChanged(object sender, EventArgs e)
        {
            this.PostMessage("tonnage_criteria_changed", null);
        }

        public void PostMessage(string messageType, object data = null)
        {
            // Returns at once and the lambda sends later, so callers get no delivery result.
            MahjMainWindowBase.BeginInvokeAsync(new Action(() => this.SendMessage(messageType, data)));
        }

        public void RefreshCards()
        {
            this.PostMessage("refresh_cards", null);
        }

        public override Task<ApiResult> PostApiRequest(ApiParams param)
        {
            // Passes this control both as the host and as the last argument.
            return PageViewModelHostExtensions.PostApiRequest(this, param, this);
        }
    }
}
