/*
 * Hosts a Chromium-backed card manager page and bridges it to the desktop application. The page
 * URL is built from the control's dependency properties and the user's management flag. H5 calls
 * arrive through InvokeApi, which reads the JSON body, loads card items through the MessageApp
 * service where needed, and raises .NET events on the UI thread. Native changes go back to the
 * page as "refresh", "consoleMessage" and "select" messages. A select message carries no payload:
 * the selection is parked in pendingSelect until the page fetches it once through
 * consumePendingSelect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jaldevo.Core;
using LanvaNo.App;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.Web.Apps.Card;
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.Types;
using LanvaNo.App.Services;
using LanvaNo.Controls.Card;
using LanvaNo.Controls.Base;
using Jaldevo.Utility;
using Newtonsoft.Json;

namespace LanvaNo.Controls.Card
{
    public partial class CardManagerControl
    {
        #region 依赖属性
        /// <summary>
        /// Read only when the page URL is built; when true the URL gets an opType parameter with
        /// the camelized Select operation.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register(nameof(SelectionMode), typeof(bool), typeof(CardManagerControl), new PropertyMetadata(false));

        /// <summary>
        /// When true the page URL gets readOnly=1; when false the parameter is left out entirely.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(CardManagerControl), new PropertyMetadata(false));

        /// <summary>
        /// Passed to the page as allowTypes exactly as given; null, empty or whitespace-only values
        /// add no parameter.
        /// </summary>
        public static readonly DependencyProperty AllowTypesProperty =
            DependencyProperty.Register(nameof(AllowTypes), typeof(string), typeof(CardManagerControl), new PropertyMetadata(null));

        public bool SelectionMode
        {
            get { return (bool)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public string AllowTypes
        {
            get { return (string)GetValue(AllowTypesProperty); }
            set { SetValue(AllowTypesProperty, value); }
        }

        /// <summary>
        /// Rebuilt on every read, so it reflects the property values and session id current at that
        /// moment.
        /// </summary>
        protected override string PageUrl
        {
            get { return BuildPageUrl(); }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Every event here is raised through UIThreadHelper by the matching InvokeApi handler, so
        /// subscribers may touch WPF controls.
        /// </summary>
        public event EventHandler<(CardMailInfo, ICardItem)> OnShowMail;
        public event EventHandler<List<ICardItem>> SendButtonClicked;
        public event EventHandler<List<ICardItem>> CirculationButtonClicked;
        public event EventHandler<CardMailItem> OnShowSentCardMail;
        public event EventHandler<TonnageItemVM> NewVesselButtonClicked;
        /// <summary>
        /// Raised only by the SubmitCards and CancelSelection page calls, which the page uses in
        /// selection mode.
        /// </summary>
        public event Action<List<ICardItem>> CardsSelected;
        public event Action SelectionCanceled;
        #endregion

        #region 页面刷新
        /// <summary>
        /// Serialized as the "refresh" payload; CardType stays null when the refresh is not tied to
        /// one card type.
        /// </summary>
        class CardRefreshMessageObj
        {
            public string Scope { get; set; }
            public string CardType { get; set; }
        }

        /// <summary>
        /// 刷新页面
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="cardType"></param>
        private void PostRefresh(string scope, CardType? cardType = null)
        {
            // The message is built inside the lambda, so scope and cardType are read when the
            // dispatcher runs it; for CardType.Invoice the payload carries the camelized enum
            // name.
            Action action = () =>
            {
                var message = new CardRefreshMessageObj
                {
                    Scope = scope,
                    CardType = cardType.HasValue ? cardType.Value.ToString().Camelize() : null
                };
                Jaldevo.App.ChromiumHost.ChromiumHost.PostMessage(this, "refresh", message);
            };

            //解决在其他线程绑定UI控件问题
            UIThreadHelper.Instance.Dispatcher.Invoke(action);
        }
        #endregion

        #region H5交互接口
        /// <summary>
        /// API names are matched case-sensitively, so "consumePendingSelect" must keep its
        /// lower-case first letter; any unmatched name, including a misspelt one, falls through to
        /// cardHandler.
        /// </summary>
        public override async Task<ApiResult> InvokeApi(ApiParams param)
        {
            switch (param.ApiName)
            {
                case "EditCard":
                    return EditCard(param);
                case "SendCards":
                    return await SendCards(param);
                case "Circulation":
                    return await Circulation(param);
                case "CreateVessel":
                    return await CreateVessel(param);
                case "ShowMail":
                    return await ShowMail(param);
                case "ShowSentCardMail":
                    return ShowSentCardMail(param);
                case "OpenHelp":
                    return OpenHelp(param);
                case "SubmitCards":
                    return await SubmitCards(param);
                case "CancelSelection":
                    return CancelSelection(param);
                case "consumePendingSelect":
                    return ConsumePendingSelect(param);
                default:
                    return await cardHandler.InvokeApi(param);
            }
        }

        private ApiResult EditCard(ApiParams param)
        {
            // The string card type from the page is mapped to the CardType enum by cardHandler
            // before the view is opened.
            var body = JsonConvert.DeserializeObject<EditCardRequestObj>(param.Body);
            var cardType = cardHandler.GetCardType(body.CardType);
            Action action = () =>
            {
                // A missing CardId becomes 0; the owning window is looked up at call time, so the
                // control must already be in a window.
                ShowView(cardType, body.CardId.GetValueOrDefault(), body.VesselId, null, Window.GetWindow(this));
            };
            UIThreadHelper.Instance.Invoke(action);
            // Runs after the edit view has been handed to the UI thread; the page gets an empty
            // result either way.
            cardHandler.RefreshCardChangeByReasonTypes();

            return ApiResult.Empty();
        }

        private async Task<ApiResult> SendCards(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<CardIdsRequestObj>(param.Body);
            var cardType = cardHandler.GetCardType(body.CardType);
            var cardIds = body.CardIds;
            // Items come back from the service in one call; the event receives whatever list it
            // returns, which may be shorter than cardIds.
            var cardItems = await LoadCardItems(cardType, cardIds);
            UIThreadHelper.Instance.Invoke(() => SendButtonClicked?.Invoke(this, cardItems));
            return ApiResult.Empty();
        }

        private async Task<ApiResult> Circulation(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<CardIdsRequestObj>(param.Body);
            var cardType = cardHandler.GetCardType(body.CardType);
            var cardIds = body.CardIds;
            var cardItems = await LoadCardItems(cardType, cardIds);
            UIThreadHelper.Instance.Invoke(() => CirculationButtonClicked?.Invoke(this, cardItems));
            return ApiResult.Empty();
        }

        private async Task<ApiResult> CreateVessel(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<CardItemRequestObj>(param.Body);
            var cardType = CardType.Tonnage;
            // CardId must be present: calling Value on a null Nullable throws
            // InvalidOperationException before any loading starts.
            var cardIds = new List<int>() { body.CardId.Value };
            var cardItems = await LoadCardItems(cardType, cardIds);
            Action action = () =>
            {
                // Assumes the first loaded item is a TonnageItem; an empty list or a different
                // item type throws inside the UI-thread action.
                TonnageItemVM tonnageItemVM = new TonnageItemVM(this.LayoutControl.Environment.SilverlightEnvironment.ServiceProvider, (TonnageItem)cardItems[0], null, true);
                NewVesselButtonClicked?.Invoke(this, tonnageItemVM);
            };
            UIThreadHelper.Instance.Invoke(action);
            return ApiResult.Empty();
        }

        private async Task<ApiResult> ShowMail(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<ShowMailRequestObj>(param.Body);
            var cardType = cardHandler.GetCardType(body.CardType);
            var cardIds = new List<int>() { body.CardId.Value };
            var cardItems = await LoadCardItems(cardType, cardIds);
            // The mail data from the page is wrapped into CardMailInfo before being paired with
            // the first loaded card for the event.
            CardMailInfo mailInfo = new CardMailInfo(body.MailInfo);
            UIThreadHelper.Instance.Invoke(() => OnShowMail?.Invoke(this, (mailInfo, cardItems[0])));
            return ApiResult.Empty();
        }

        private ApiResult ShowSentCardMail(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<ShowSentCardMailRequestObj>(param.Body);
            // No card lookup is made here; the event receives only the mail item built from the
            // request body.
            var sentCardMail = new CardMailItem(body.MailItem);
            Action action = () =>
            {
                this.OnShowSentCardMail?.Invoke(this, sentCardMail);
            };
            UIThreadHelper.Instance.Invoke(action);
            return ApiResult.Empty();
        }

        private ApiResult OpenHelp(ApiParams param)
        {
            Action action = () =>
            {
                // Opens the shared help path used by the Chromium message windows, not a
                // card-specific page.
                Chromium.ChromiumHelpHelper.ShowHelp(Jaldevo.App.ChromiumHost.MessageChromiumWindow.HelpPath);
            };
            UIThreadHelper.Instance.Invoke(action);
            return ApiResult.Empty();
        }

        private async Task<ApiResult> SubmitCards(ApiParams param)
        {
            var body = JsonConvert.DeserializeObject<CardIdsRequestObj>(param.Body);
            var cardType = cardHandler.GetCardType(body.CardType);
            var cardIds = body.CardIds;
            var cardItems = await LoadCardItems(cardType, cardIds);
            // Unlike SendCards, this event has no sender argument; subscribers get only the loaded
            // items.
            UIThreadHelper.Instance.Invoke(() => CardsSelected?.Invoke(cardItems));
            return ApiResult.Empty();
        }

        private ApiResult CancelSelection(ApiParams param)
        {
            // Returns at once with an empty result; the page does not wait for subscribers beyond
            // this call.
            UIThreadHelper.Instance.Invoke(() => SelectionCanceled?.Invoke());
            return ApiResult.Empty();
        }

        /// <summary>
        /// 取待选中的卡片信息（一次性消费），供 SelectCard* 机制使用。
        /// </summary>
        private ApiResult ConsumePendingSelect(ApiParams param)
        {
            // Read-and-clear: the first call after PostSelect returns the selection, and any later
            // call returns null until the next select. If two selects are posted before the page
            // consumes, only the later one survives.
            var selected = pendingSelect;
            pendingSelect = null;
            return ApiResult.Success(selected);
        }

        /// <summary>
        /// 获取卡片及数据
        /// </summary>
        private Task<List<ICardItem>> LoadCardItems(CardType cardType, List<int> cardIds)
        {
            // The service provider is reached through LayoutControl, so this needs the control to
            // be attached to its layout environment.
            var provider = this.LayoutControl.Environment.SilverlightEnvironment.ServiceProvider;
            return provider.GetSlngService<MessageApp>().GetCardItems(cardType, cardIds);
        }
        #endregion

        #region ========选卡屏障（幂等选中）========

        /// <summary>
        /// 按船舶信息选中卡片：有船舶编号时查询船舶并附带船舶信息，然后投递选中消息。
        /// </summary>
        public void SelectCardWithVessel(int? cardId, int? vesselId)
        {
            // Runs on a thread-pool task because the vessel lookup is awaited; the continuation
            // runs only when the task faults and hands the base exception to ExceptionHelper.
            Task.Run(async () =>
            {
                var select = new CardSelectMessageObj();
                // The card type is fixed to Invoice here and camelized like the other messages.
                select.CardType = CardType.Invoice.ToString().Camelize();
                select.CardId = cardId;
                // Without a vessel id no lookup happens and the message carries only card type and
                // id.
                if (vesselId.HasValue)
                {
                    var vessel = await this.LayoutControl.Environment.SilverlightEnvironment.ServiceProvider
                        .GetSlngService<LanvaNo.App.MessageApp>().GetVessel(vesselId.Value);
                    // A vessel id that resolves to nothing still posts the selection, just without
                    // VesselInfo.
                    if (vessel != null)
                    {
                        select.VesselInfo = new VesselRefObj()
                        {
                            VesselId = vessel.VesselId,
                            VesselNameEn = vessel.VesselNameEn
                        };
                    }
                }

                // Called from the background task, so pendingSelect is set off the UI thread on
                // this path.
                PostSelect(select);
            }).ContinueWith(t => ExceptionHelper.HandleException(t.Exception.GetBaseException(), ProjectInfo.MessageProjectName, this.LayoutControl), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void SelectCardWithMailInfo(CardType cardType, int? cardId, CardMailInfo mailInfo, string mailSubject)
        {
            // Builds and posts on the UI thread; a null mailInfo leaves MailInfo null rather than
            // wrapping it.
            Action op = () =>
            {
                var select = new CardSelectMessageObj();

                select.CardType = cardType.ToString().Camelize();
                select.CardId = cardId;
                select.MailInfo = mailInfo == null ? null : new CardMailInfoObj(mailInfo);
                select.MailSubject = mailSubject;
                PostSelect(select);
            };
            UIThreadHelper.Instance.Invoke(op);
        }

        /// <summary>
        /// 把 select 消息投递给 hybrid（H5 侧）
        /// </summary>
        private void PostSelect(CardSelectMessageObj select)
        {
            // The selection must be stored before the message is posted, because the page reacts
            // by calling consumePendingSelect to fetch it.
            pendingSelect = select;
            try
            {
                // Failures while posting are reported through ExceptionHelper and not rethrown, so
                // pendingSelect stays set until consumed or overwritten.
                Jaldevo.App.ChromiumHost.ChromiumHost.PostMessage(this, "select");
            }
            catch (Exception e)
            {
                ExceptionHelper.HandleException(e, ProjectInfo.MessageProjectName, this.LayoutControl);
            }
        }

        /// <summary>
        /// 卡片管理页面地址
        /// </summary>
        private string BuildPageUrl()
        {
            // The query combines the web query base URL, the "card" app name, this control's
            // Chromium session id and the URL parameters; "manager" is then joined in front of
            // that query.
            string query = UrlHelper.BuildUrl(LanvaNo.WebApi.WebBaseUrl.QueryUrl, "card", Jaldevo.App.ChromiumHost.ChromiumHost.GetSessionId(this), GetUrlParams());
            return UrlHelper.Combine("manager", query);
        }

        private Dictionary<string, string> GetUrlParams()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // canEdit is always added: the camelized Preview mode when the user's management flag
            // passes IsPreMail, otherwise the camelized DataEnquiry mode. With SelectionMode on,
            // ReadOnly off and AllowTypes blank, only canEdit and opType appear.
            dictionary.AddParam("canEdit", LanvaNo.Utils.CommonUtil.IsPreMail(this.LayoutControl.Environment.SilverlightEnvironment.EmpUser.MgmtFlag) ? CardMode.Preview.ToString().Camelize() : CardMode.DataEnquiry.ToString().Camelize());

            if (this.SelectionMode)
            {
                dictionary.AddParam("opType", CardOpType.Select.ToString().Camelize());
            }

            if (this.ReadOnly)
            {
                dictionary.AddParam("readOnly", "1");
            }
            if (!String.IsNullOrWhiteSpace(this.AllowTypes))
            {
                dictionary.AddParam("allowTypes", this.AllowTypes);
            }
            return dictionary;
        }
        #endregion


        #region ChromiumHost刷新UI后续处理
        /// <summary>
        /// Registration with ChromiumHost and the CardManager subscriptions must be paired with
        /// OnBindingDestroyed; otherwise the singleton keeps delegates to this control and keeps
        /// sending it messages.
        /// </summary>
        public override void OnBindingCreating()
        {
            Jaldevo.App.ChromiumHost.ChromiumHost.Register(this);
            var cardManager = CardManager.Instance;
            cardManager.CardCreated += CardManager_CardCreated;
            cardManager.CardSended += CardManager_CardSended;
            cardManager.CardLoadingStatusChanged += CardManager_CardLoadingStatusChanged;
        }
        /// <summary>
        /// Removes exactly the three handlers added in OnBindingCreating, so the two methods must
        /// be kept in step when handlers change.
        /// </summary>
        public override void OnBindingDestroyed()
        {
            Jaldevo.App.ChromiumHost.ChromiumHost.Unregister(this);
            var cardManager = CardManager.Instance;
            cardManager.CardCreated -= CardManager_CardCreated;
            cardManager.CardSended -= CardManager_CardSended;
            cardManager.CardLoadingStatusChanged -= CardManager_CardLoadingStatusChanged;
        }

        private void CardManager_CardCreated(object sender, CardCreatedEventArgs e)
        {
            // A new card refreshes only the list, scoped to the created card's type.
            this.PostRefresh(CardRefreshScope.List, e.CardType);
        }
        private void CardManager_CardSended(object sender, EventArgs e)
        {
            // Sending refreshes card status for every card type, since no type is passed.
            this.PostRefresh(CardRefreshScope.Status);
        }

        private void CardManager_CardLoadingStatusChanged(object sender, LoadingStatus status)
        {
            // The console text is fetched on the thread that raised the event, before switching to
            // the UI thread; the status value itself is not forwarded to the page.
            var message = cardHandler.GetCardConsole();
            Action notify = () =>
            {
                Jaldevo.App.ChromiumHost.ChromiumHost.PostMessage(this, "consoleMessage", message);
            };
            //解决在其他线程绑定UI控件问题
            UIThreadHelper.Instance.Dispatcher.Invoke(notify);
        }
        #endregion
    }
}
