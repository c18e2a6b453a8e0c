/*
 * Hosts a card-manager web page inside a desktop control and connects that page to the desktop
 * side in both directions. The page address is rebuilt from the SelectionMode, ReadOnly and
 * AllowTypes properties plus the current user's license state. Calls from the page arrive in
 * InvokeApiAsync, which binds the request data, loads card items through the card manager and
 * raises this control's events on the main window. Calls toward the page work in two steps: a
 * selection request is kept in pendingSelect and only a bare notification is posted, and a later
 * consume-pending-select call returns it and clears it. Card-manager events subscribed in
 * SubscribeCardEvents become refresh or loading-status messages for the page.
 */
using System;
using Jaldevo.App.Controls;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.Web;
using LanvaNo.Web.Apps.Card;
using LanvaNo.Windows.Card;
using System.Windows.Controls;
using LanvaNo.Web.Apps.Vessel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.Converters.Project;

#pragma warning disable CS1998
#pragma warning disable CS8629
#pragma warning disable CS8602

namespace LanvaNo.Controls.Card
{
    public partial class CardManagerControl : BrowserControlBase
    {
        /// <summary>
        /// Read each time the URL is built; when true, GetUrlParams adds the selection-mode
        /// parameter.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(bool), typeof(CardManagerControl), new PropertyMetadata(false));

        public bool SelectionMode
        {
            get => (bool)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        /// <summary>
        /// When true, GetUrlParams adds the read-only parameter to the page URL.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register("ReadOnly", typeof(bool), typeof(CardManagerControl), new PropertyMetadata(false));

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        /// <summary>
        /// Passed to the page unchanged as the allow-types parameter; null or an empty string
        /// leaves the parameter out.
        /// </summary>
        public static readonly DependencyProperty AllowTypesProperty =
            DependencyProperty.Register("AllowTypes", typeof(string), typeof(CardManagerControl), new PropertyMetadata(null));

        public string AllowTypes
        {
            get => (string)GetValue(AllowTypesProperty);
            set => SetValue(AllowTypesProperty, value);
        }

        /// <summary>
        /// Payload of the workspace refresh message; CardType stays null when the refresh has no
        /// card type, as for sent cards.
        /// </summary>
        private class CardRefreshMessageObj
        {
            public string Scope { get; set; }
            public string CardType { get; set; }
        }

        /// <summary>
        /// ContentKey and PageUrl both rebuild the same URL on every read, so a change to the
        /// dependency properties or the license shows up in both.
        /// </summary>
        protected override string ContentKey => BuildPageUrl();

        protected override string PageUrl
        {
            get { return BuildPageUrl(); }
        }

        #region Events

        public event EventHandler<(CardMailInfo mailInfo, ICardItem cardItem)> OnShowMail;
        public event EventHandler<List<ICardItem>> SendButtonClicked;
        public event EventHandler<List<ICardItem>> CirculationButtonClicked;
        public event EventHandler<CardMailItem> OnShowSentCardMail;
        public event EventHandler<TonnageItemVM> NewVesselButtonClicked;
        public event Action<List<ICardItem>> CardsSelected;
        public event Action SelectionCanceled;

        #endregion

        #region Public

        /// <summary>
        /// Runs on the thread pool because the vessel lookup is awaited; if vesselId is null or no
        /// vessel is found, the request goes out without a Vessel. Exceptions are unwrapped with
        /// GetBaseException and recorded by the OnlyOnFaulted continuation, so the caller never
        /// sees them.
        /// </summary>
        public void SelectCardWithVessel(int? cardId, int? vesselId)
        {
            _ = Task.Run(async () =>
            {
                var select = new CardSelectMessageObj()
                {
                    CardType = CardType.Tonnage.ToString().ToCamelCase(),
                    CardId = cardId
                };

                if (vesselId.HasValue)
                {
                    var vessel = await GetCardManager().CardManager.GetVesselInfo(vesselId.Value);

                    if (vessel != null)
                    {
                        select.Vessel = new VesselRefObj();
                        select.Vessel.Id = vessel.Id;
                        select.Vessel.Name = vessel.VesselName;
                    }
                }

                PostSelect(select);
            }).ContinueWith(t => ErrorRecorder.RecordException(t.Exception.GetBaseException(), "CardManagerControl.SelectCardWithVessel failed", null), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Builds the request on the main window; a null mailInfo gives a null MailInfo rather than
        /// an empty one.
        /// </summary>
        public void SelectCardWithMailInfo(CardType cardType, int? cardId, CardMailInfo mailInfo, string mailSubject)
        {
            RunOnMainWindow(() =>
            {
                var select = new CardSelectMessageObj()
                {
                    CardType = cardType.ToString().ToCamelCase(),
                    CardId = cardId,
                    MailInfo = (mailInfo != null) ? CardMailInfoObj.From(mailInfo) : null,
                    MailSubject = mailSubject,
                };

                PostSelect(select);
            });
        }

        #endregion

        #region WebApp Data

        /// <summary>
        /// Holds only the latest request: a second PostSelect before it is consumed replaces the
        /// first. Set by PostSelect and read and cleared by ConsumePendingSelect.
        /// </summary>
        private CardSelectMessageObj pendingSelect;

        private void PostSelect(CardSelectMessageObj select)
        {
            // Stored before posting so the data is already there when the page reacts to the
            // notification.
            pendingSelect = select;

            try
            {
                // The event carries no data; the page gets the request through the
                // consume-pending-select action. If posting throws, the error is recorded and
                // pendingSelect stays set.
                App.PostEvent(this, MessagesConst.CARD_OPS_DATA_CARD_SELECT, null);
            }
            catch (Exception e)
            {
                ErrorRecorder.RecordException(e, "CardManagerControl.PostSelect failed", null);
            }
        }

        private string BuildPageUrl()
        {
            // For example, with SelectionMode true, ReadOnly false and AllowTypes set, the query
            // gets three parameters: licensed, selection mode and allow types.
            var query = UrlBuilder.BuildQuery(ContextFactory.Create(), CardsConst.URL_PAGE_CARD_MANAGER, PageKey, GetUrlParams());

            return UrlResolver.Combine(CardsConst.URL_BASE, query);
        }

        private Dictionary<string, string> GetUrlParams()
        {
            var urlParams = new Dictionary<string, string>();

            // Added on every build, so the dictionary is never empty.
            urlParams.Add(CardsConst.URL_PARAM_LICENSED, MessagesContext.CurrentUser.License.IsValid ? CardsConst.URL_VALUE_LICENSED : CardsConst.URL_VALUE_UNLICENSED);

            if (SelectionMode)
            {
                urlParams.Add(CardsConst.URL_PARAM_SELECTION_MODE, CardsConst.URL_VALUE_SELECTION_MODE);
            }

            if (ReadOnly)
            {
                urlParams.Add(CardsConst.URL_PARAM_READ_ONLY, CardsConst.URL_VALUE_READ_ONLY);
            }

            if (!string.IsNullOrEmpty(AllowTypes))
            {
                urlParams.Add(CardsConst.URL_PARAM_ALLOW_TYPES, AllowTypes);
            }

            return urlParams;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Adds this control's card-manager handlers on top of the base subscriptions. The matching
        /// removals are in DetachCardEvents, and both lists must be kept in step.
        /// </summary>
        protected override void SubscribeCardEvents()
        {
            // Base handlers are subscribed first; DetachCardEvents removes the same three handlers
            // after the base ones.
            base.SubscribeCardEvents();

            CardManager cardManager = GetCardManager().CardManager;
            cardManager.CardCreated += CardManager_CardCreated;
            cardManager.CardSended += CardManager_CardSended;
            cardManager.CardLoadingStatusChanged += CardManager_CardLoadingStatusChanged;
        }

        protected override void DetachCardEvents()
        {
            base.DetachCardEvents();

            CardManager cardManager = GetCardManager().CardManager;
            cardManager.CardCreated -= CardManager_CardCreated;
            cardManager.CardSended -= CardManager_CardSended;
            cardManager.CardLoadingStatusChanged -= CardManager_CardLoadingStatusChanged;
        }

        private void CardManager_CardCreated(object sender, CardCreatedEventArgs e)
        {
            // A new card tells the page to refresh in the add scope, naming the card's type.
            PostRefresh(MessagesConst.SCOPE_ADD, e.CardType);
        }

        private void CardManager_CardSended(object sender, EventArgs e)
        {
            // A sent card tells the page to refresh in the remove scope, with no card type.
            PostRefresh(MessagesConst.SCOPE_REMOVE);
        }

        /// <summary>
        /// The page is told that the loading status changed, and the message carries the new
        /// status.
        /// </summary>
        private void CardManager_CardLoadingStatusChanged(object sender, LoadingStatus status)
        {
            // The anonymous object gives the message a single property named status.
            var message = new { status };

            RunOnMainWindow(() => _ = App.PostEvent(this, MessagesConst.CARD_CLD_EVENT_CARD_LOADING_STATUS_CHANGED, message));
        }

        private void PostRefresh(string scope, CardType? cardType = null)
        {
            // The message is built and posted on the main window, so these handlers may be called
            // from any thread.
            RunOnMainWindow(() =>
            {
                var message = new CardRefreshMessageObj
                {
                    Scope = scope,
                    CardType = cardType?.ToString().ToCamelCase()
                };

                _ = App.PostEvent(this, MessagesConst.CARD_CLD_REFRESH_WORKSPACE, message);
            });
        }

        #endregion

        /// <summary>
        /// Dispatches on the action name. Actions not listed here go to cardHandler.Run. The listed
        /// handlers return success once their main-window work has been handed to RunOnMainWindow,
        /// with no result from the raised events.
        /// </summary>
        public override async Task<ApiResult> InvokeApiAsync(ApiParams param)
        {
            switch (param.Action)
            {
                case MessagesConst.CARD_API_EDIT_CARD:
                    return EditCard(param);

                case MessagesConst.CARD_API_SEND_CARDS:
                    return await SendCards(param);

                case MessagesConst.CARD_API_CIRCULATION:
                    return await Circulation(param);

                case MessagesConst.CARD_API_CREATE_VESSEL:
                    return await CreateVessel(param);

                case MessagesConst.CARD_API_SHOW_MAIL:
                    return await ShowMail(param);

                case MessagesConst.CARD_API_SHOW_SENT_CARD_MAIL:
                    return ShowSentCardMail(param);

                case MessagesConst.CARD_API_OPEN_HELP:
                    return OpenHelp(param);

                case MessagesConst.CARD_API_SUBMIT_CARDS:
                    return await SubmitCards(param);

                case MessagesConst.CARD_API_CANCEL_SELECTION:
                    return CancelSelection(param);

                case MessagesConst.CARD_API_CONSUME_PENDING_SELECT:
                    return ConsumePendingSelect(param);

                default:
                    return await cardHandler.Run(param);
            }
        }

        /// <summary>
        /// Requires body.CardId: reading Value on a null Nullable throws inside the main-window
        /// callback. BeginEdit is called before the editor window opens, and the window is owned by
        /// the one that holds this control.
        /// </summary>
        private ApiResult EditCard(ApiParams param)
        {
            var body = RequestBinder.Bind<EditCardRequestObj>(param.Data);

            var cardType = cardHandler.ParseCardType(body.Type);

            cardHandler.BeginEdit();

            RunOnMainWindow(() =>
            {
                CardEditWindow.Open(cardType, body.CardId.Value, body.LabelId, null, Window.GetWindow(this));
            });

            return ApiResult.Success();
        }

        /// <summary>
        /// Loads the requested cards by id, then passes the loaded list to SendButtonClicked
        /// subscribers.
        /// </summary>
        private async Task<ApiResult> SendCards(ApiParams param)
        {
            var cardRequest = RequestBinder.Bind<CardIdsRequestObj>(param.Data);

            var cardItems = await LoadCardItems(cardHandler.ParseCardType(cardRequest.Type), cardRequest.CardIds);

            RunOnMainWindow(() => SendButtonClicked?.Invoke(this, cardItems));

            return ApiResult.Success();
        }

        /// <summary>
        /// Same flow as SendCards, but raises CirculationButtonClicked.
        /// </summary>
        private async Task<ApiResult> Circulation(ApiParams param)
        {
            var cardRequest = RequestBinder.Bind<CardIdsRequestObj>(param.Data);

            var cardItems = await LoadCardItems(cardHandler.ParseCardType(cardRequest.Type), cardRequest.CardIds);

            RunOnMainWindow(() => CirculationButtonClicked?.Invoke(this, cardItems));

            return ApiResult.Success();
        }

        /// <summary>
        /// A missing CardId becomes 0 through GetValueOrDefault. The first loaded item is cast to
        /// TonnageItem, so the load must return at least one item of that type.
        /// </summary>
        private async Task<ApiResult> CreateVessel(ApiParams param)
        {
            var body = RequestBinder.Bind<CardItemRequestObj>(param.Data);
            var cardItems = await LoadCardItems(CardType.Tonnage, new List<int> { body.CardId.GetValueOrDefault() });

            RunOnMainWindow(() => NewVesselButtonClicked?.Invoke(this, new TonnageItemVM(CultureInfo.CurrentCulture, (TonnageItem)cardItems[0], null, false)));

            return ApiResult.Success();
        }

        /// <summary>
        /// The mail info is converted before loading, and the event gets the first loaded card, so
        /// the id must match a card of the parsed type.
        /// </summary>
        private async Task<ApiResult> ShowMail(ApiParams param)
        {
            var body = RequestBinder.Bind<ShowMailRequestObj>(param.Data);
            var mailInfo = body.MailInfo.ToCardMailInfo();
            var cardItems = await LoadCardItems(cardHandler.ParseCardType(body.Type), new List<int> { body.CardId.GetValueOrDefault() });

            RunOnMainWindow(() =>
            OnShowMail?.Invoke(this, (mailInfo, cardItems[0])));

            return ApiResult.Success();
        }

        /// <summary>
        /// No card is loaded here; only the converted mail item is passed to the event.
        /// </summary>
        private ApiResult ShowSentCardMail(ApiParams param)
        {
            var body = RequestBinder.Bind<ShowSentCardMailRequestObj>(param.Data);

            var mailItem = body.MailItem.ToCardMailItem();

            RunOnMainWindow(() => OnShowSentCardMail?.Invoke(this, mailItem));

            return ApiResult.Success();
        }

        private ApiResult OpenHelp(ApiParams param)
        {
            // UseShellExecute set to true makes the operating system's shell open the help URL
            // with its default handler instead of treating it as an executable path.
            RunOnMainWindow(() => System.Diagnostics.Process.Start(new ProcessStartInfo(CardsConst.URL_CARD_OPS_HELP) { UseShellExecute = true }));

            return ApiResult.Success();
        }

        /// <summary>
        /// Used in selection mode: the chosen cards are loaded and handed to CardsSelected.
        /// </summary>
        private async Task<ApiResult> SubmitCards(ApiParams param)
        {
            var cardRequest = RequestBinder.Bind<CardIdsRequestObj>(param.Data);

            var cardItems = await LoadCardItems(cardHandler.ParseCardType(cardRequest.Type), cardRequest.CardIds);

            RunOnMainWindow(() => CardsSelected?.Invoke(cardItems));

            return ApiResult.Success();
        }

        private ApiResult CancelSelection(ApiParams param)
        {
            // Only raises the event; pendingSelect is left as it is.
            RunOnMainWindow(() =>
            {
                SelectionCanceled?.Invoke();
            });

            return ApiResult.Success();
        }

        private ApiResult ConsumePendingSelect(ApiParams param)
        {
            // Read and then cleared, so each request is delivered once; a second call returns
            // success with null data.
            var data = pendingSelect;
            pendingSelect = null;

            return ApiResult.Success(data);
        }

        /// <summary>
        /// Shared by every handler that turns ids from the page into card items; the ids are passed
        /// to the card manager unchanged.
        /// </summary>
        private Task<List<ICardItem>> LoadCardItems(CardType cardType, List<int> cardIds)
        {
            var cardManager = GetCardManager();

            return cardManager.CardManager.GetItemListByIds(cardType, cardIds);
        }
    }
}
