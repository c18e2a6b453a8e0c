/*
 * Hosts the vessel web app in a web view and connects the page's requests to desktop dialogs and
 * events. The page URL carries the connected user and group ids. While the control is loaded, it
 * listens on the weak-reference messenger for string-pair messages and passes a path-changed
 * notice to the page as JSON. Requests from the page go through Invoke: the email handler sees
 * them first, then the edit, select and card-creation commands are handled here, and anything else
 * goes to the vessel handler. Work on windows and events is sent to the main thread through
 * mainthread.
 */
using Jaldevo.App.Web;
using LanvaNo.Controls.Card.Web;
using LanvaNo.Models;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mail;
using LanvaNo.Web.Apps.Vessel;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.Dialogs;
using LanvaNo.Windows;
using Jaldevo.DbLib;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Card;
using static LanvaNo.Api.VesselApiService;
using LanvaNo.Dialogs.Vessel;

namespace LanvaNo.Controls.Vessel
{
    /// <summary>
    /// 선박 컨트롤
    /// </summary>
    public partial class VesselControl : WebAppControlBase
    {
        public event EventHandler<int> OnVesselSelected;  // 선박이 선택되었을 때 발생하는 이벤트

        public bool SelectionMode { get; set; } = false;  // 선박 선택 모드 여부

        public string SearchKeyword { get; set; }  // 검색 키워드

        protected override string PageUrl => BuildPageUrl();

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // This registration matches the Unregister in OnUnloaded, so the handler only receives
            // messages while the control is loaded.
            WeakReferenceMessenger.Default.Register<object, ValueTuple<string, string>>(OnVesselPathChanged);
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            WeakReferenceMessenger.Default.Unregister<ValueTuple<string, string>>(OnVesselPathChanged);
        }

        private Task OnVesselPathChanged(object sender, ValueTuple<string, string> e)
        {
            mainthread(() =>
            {
                // The enum is cast to int before it is converted, so the message type is built
                // from its numeric value.
                PostVesselMessage(((int)VesselWebMessageType.VesselPathChanged).xToString());
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// 선박 WebApp URL 생성 (파라미터 없음)
        /// </summary>
        private string BuildPageUrl()
        {
            // With user id 7 and group 3, the fragment is the WebClient parameter prefix followed
            // by "i=7&m=3".
            var urlFragment = string.Format("{0}i={1}&m={2}", WebClient.GetParameterStringForWebViewUrl(), ConnectUserId, ConnectGroupId);

            return UrlHelper.Combine(WebClient.VesselWebAppUrl, urlFragment);
        }

        /// <summary>
        /// 선박 WebApp URL 파라미터
        /// </summary>
        private Dictionary<string, string> GetUrlParams()
        {
            var urlParams = new Dictionary<string, string>();
            // Only ConstDefault.ENG gives "en"; every other language value gives "ko".
            urlParams.AddFormatted("language", CurrentLang == ConstDefault.ENG ? "en" : "ko");

            // The selection and search entries are added only when they are set, so an empty
            // keyword adds no entry.
            if (SelectionMode)
            {
                urlParams.AddFormatted("selectionmode", "true");
            }

            if (!string.IsNullOrEmpty(SearchKeyword))
            {
                urlParams.AddFormatted("searchkeyword", SearchKeyword);
            }

            return urlParams;
        }

        /// <summary>
        /// 새로고침
        /// </summary>
        public void Refresh()
        {
            PostVesselMessage(VesselWebMessageType.RefreshVessel.xToString());
        }

        private void PostVesselMessage(string type)
        {
            var vesselMessage = new VesselWebMessageObj();
            vesselMessage.SetVesselMessageType(type);
            string json = System.Text.Json.JsonSerializer.Serialize(vesselMessage);
            PostMessage(json);
        }

        public override async Task<ApiResult> Invoke(ApiParams param)
        {
            // A command the email handler accepts never reaches the switch below.
            if (emailHandler.CanHandle(param))
                return await emailHandler.Handle(param);

            switch (param.Command)
            {
                case VesselAppApiServices.EDIT_VESSEL:
                    return EditVessel(param);
                case VesselAppApiServices.SELECT_VESSEL:
                    return SelectVessel(param);
                case VesselAppApiServices.CREATE_CARD:
                    return CreateCard(param);
                default:
                    break;
            }
            // Commands that are not matched above are passed to the vessel handler.
            return await vesselHandler.Invoke(param);
        }

        private ApiResult EditVessel(ApiParams param)
        {
            var editRequest = param.retrieveQuery<EditRequestObj>();
            // The edit dialog opens only for this code; for any other code the call still returns
            // success and does nothing.
            if (editRequest.Code == VesselWebError.Error999)
            {
                mainthread(() => VesselEditDialog.ShowEditDialog(editRequest.VesselId.Value, editRequest.VesselName, editRequest.ImoNo, Window.GetWindow(this)));
            }
            return ApiResult.VoidSuccess;
        }

        private ApiResult SelectVessel(ApiParams param)
        {
            var vesselObj = param.retrieveQuery<VesselRequestObj>();
            var vesselId = vesselObj.VesselId.Value;
            mainthread(() =>
            {
                // The check runs on the main thread, so with no subscriber the selection is
                // dropped without error.
                if (OnVesselSelected == null)
                    return;
                OnVesselSelected(this, vesselId);
            });
            return ApiResult.VoidSuccess;
        }

        private ApiResult CreateCard(ApiParams param)
        {
            var cardRequest = param.retrieveQuery<CardRequestObj>();
            // The task is not awaited, so success goes back to the page before the tonnage is
            // loaded, and failures inside the task are not reported to it.
            Task.Run(async () =>
            {
                await OpenTonnageCardEditor(cardRequest.VesselId);
            });
            return ApiResult.VoidSuccess;

            async Task OpenTonnageCardEditor(int vesselId)
            {
                // The fetch runs off the UI thread, and only the dialog work is sent to the main
                // thread.
                var currentTonnage = await TonnageApi.GetCurrentTonnageByVesselId(ConnectInfo.Default(), vesselId);
                mainthread(() =>
                {
                    var tonnage = CardCreateHelper.ShowCardEditDialog(currentTonnage, Window.GetWindow(this)) as TonnageItem;
                    // If the dialog is cancelled or returns anything other than a TonnageItem, the
                    // flow stops here.
                    if (tonnage == null)
                        return;
                    // ShowDialog returns a nullable bool, so the message view opens only on an
                    // explicit true.
                    if (new CardCreatedDialog(Window.GetWindow(this), tonnage.TONNAGE_NM, tonnage.Uid).ShowDialog() == true)
                    {
                        MessageViewHelper.OpenForVessel(MainWindow.Instance, tonnage.SHIP_UID, tonnage.Uid);
                    }
                });
            }
        }
    }
}
