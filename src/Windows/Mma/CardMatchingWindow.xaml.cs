/*
 * Hosts a card-matching web page and relays messages between it and the desktop view model. Open,
 * ChangeCard and CloseOpened act on the first loaded instance of this window, so an open window is
 * reused and retargeted instead of duplicated. Card changes and view model events reach the page
 * through OnPostMessage. Page commands arrive in HandleApiRequest and are either handled here or
 * passed to cardActionRunner.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Data;
using Jaldevo.App.Interface;
using Jaldevo.App.Web;
using LanvaNo.Controls;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using localctx = LanvaNo.Context.LanvaNoContext;

namespace LanvaNo.Windows.Mma
{
    /// <summary>
    /// CardMatchingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CardMatchingWindow : JaldevoAppWindow, IApplicationPage
    {
        public string CardType => cardType;
        public int CardId => cardId;

        private MmaManagerVM ViewModel => localctx.Instance.MmaManagerVM;
        public Window HostWindow => this;

        /// <summary>
        /// Rebuilt on each read, so the URL reflects whatever card type and id SetCard last stored;
        /// an id of 42 is sent as "42".
        /// </summary>
        protected override string PageUrl => BuildPageUrl();

        private string BuildPageUrl()
        {
            var repo = localctx.Instance.Repository;

            var appName = "maritime-net";
            var appId = appid;
            var queryParams = new Dictionary<string, string>();
            queryParams["mode"] = ServerConfig.IsIntranet ? "intranet" : "internet";
            queryParams["card-type"] = cardType;
            queryParams["card-id"] = $"{cardId}";

            var url = repo.BuildUrlString(appName, appId, queryParams);
            return url.TrimSafety("#/card-matching");
        }

        /// <summary>
        /// Reuses a loaded window by switching its card and bringing it forward; otherwise creation
        /// is queued through App.DispatchAsync, so no new window exists yet when this returns.
        /// </summary>
        public static void Open(string cardType, int cardId, Window owner, Func<ApiParams, IApplicationPage, Task<ApiResult>> cardActionRunner)
        {
            var matchWindow = FindOpenedWindow();
            if (matchWindow != null)
            {
                matchWindow.SetCard(cardType, cardId);
                matchWindow.Activate();
                matchWindow.Focus();
                return;
            }

            App.DispatchAsync(() => OpenNew(cardType, cardId, owner, cardActionRunner));
        }

        public static void ChangeCard(string cardType, int cardId)
        {
            var matchWindow = FindOpenedWindow();
            if (matchWindow == null)
                return;

            matchWindow.SetCard(cardType, cardId);
        }

        public static void CloseOpened()
        {
            var matchWindow = FindOpenedWindow();
            if (matchWindow == null)
                return;

            matchWindow.Close();
        }

        /// <summary>
        /// Only loaded instances count, so a window not yet loaded is ignored, and when several are
        /// loaded the first in the application's window list is used.
        /// </summary>
        private static CardMatchingWindow FindOpenedWindow()
        {
            return Application.Current.Windows.OfType<CardMatchingWindow>()
                .FirstOrDefault(x => x.IsLoaded);
        }

        private void SetCard(string cardType, int cardId)
        {
            // Skips only when both values match: the same type with id 7 changed to 8 still stores
            // the new key and notifies the page.
            bool isChanged = this.cardType != cardType;
            if (!isChanged && this.cardId == cardId)
                return;

            this.cardType = cardType;
            this.cardId = cardId;

            // Calls OnPostMessage directly rather than through PostMessage, so this message is not
            // queued through App.DispatchAsync.
            OnPostMessage(MessageType.CARD_CHANGE, new MmaCardKeyObj { card_type = cardType, card_id = cardId });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaching both handlers stops the view model from calling into a closed window,
            // since its event subscriptions would otherwise keep reaching this instance.
            ViewModel.BunkerPricesChanged -= ViewModel_BunkerPricesChanged;
            ViewModel.TonnageThreadCriteriaChanged -= ViewModel_TonnageThreadCriteriaChanged;

            base.OnClosed(e);
        }

        private void ViewModel_BunkerPricesChanged()
        {
            PostMessage(MessageType.BUNKER_PRICE_CHANGE, null);
        }

        private void ViewModel_TonnageThreadCriteriaChanged(object sender, EventArgs e)
        {
            PostMessage(MessageType.TONNAGE_THREAD_CHANGE, null);
        }

        /// <summary>
        /// Queued through App.DispatchAsync, so view model events post to the page later rather
        /// than inline.
        /// </summary>
        public void PostMessage(string messageType, object data = null)
        {
            App.DispatchAsync(() => this.OnPostMessage(messageType, data));
        }

        /// <summary>
        /// Three command values are handled here through App.Dispatch; any other value goes to
        /// cardActionRunner together with this page.
        /// </summary>
        public override Task<ApiResult> HandleApiRequest(ApiParams param)
        {
            var command = param.GetValue("command");
            if (command == "matching-card-ready")
                return App.Dispatch(MatchingCardReady);
            if (command == "to-estimator")
                return App.Dispatch(() => ToEstimator(param));
            if (command == "to-distance")
                return App.Dispatch(() => ToDistance(param));

            return cardActionRunner(param, this);
        }

        private Task<ApiResult> MatchingCardReady()
        {
            // Answers the page's readiness signal with the current card key, so a page that loads
            // after SetCard still learns which card to show.
            OnPostMessage(MessageType.MATCHING_READY, new MmaCardKeyObj { card_type = cardType, card_id = cardId });
            return Task.FromResult(ApiResult.Okay());
        }

        private Task<ApiResult> ToEstimator(ApiParams param)
        {
            return OpenMatchedData(param, MamdProgram.Estimator, localctx.Instance.MmaManagerVM.LoadEstimatorMamdData);
        }

        private Task<ApiResult> ToDistance(ApiParams param)
        {
            return OpenMatchedData(param, MamdProgram.Distance, localctx.Instance.MmaManagerVM.LoadMamdData);
        }

        private async Task<ApiResult> OpenMatchedData(ApiParams param, MamdProgram program, Func<string, int, IEnumerable<(string card_type, int card_id)>, Task<MamdData>> loadMamdData)
        {
            var obj = param.ToObject<MmaMatchedDataRequestObj>();

            // An unavailable program and a declined confirmation both end with Okay, so the page
            // sees no error in either case.
            if (!program.IsAvailable(this))
                return ApiResult.Okay();

            if (!program.Confirm(this, obj.cards.Count))
                return ApiResult.Okay();

            // The main card key and each listed card's type and id go to the loader; card_id must
            // be present because it is read through Value.
            var data = await loadMamdData(obj.card_type, obj.card_id.Value, obj.cards.Select(card => (card.card_type, card.card_id)));
            program.Open(data);
            return ApiResult.Okay();
        }
    }
}
