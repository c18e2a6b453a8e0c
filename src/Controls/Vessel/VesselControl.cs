using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Web.Apps.Vessel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace LanvaNo.Controls.Vessel
{
    /// <summary>
    /// 선박목록 컨트롤
    /// </summary>
    public partial class VesselControl : BrowserControlBase
    {
        /// <summary>
        /// 선박 선택 모드
        /// </summary>
        public bool SelectionMode { get; set; }
        /// <summary>
        /// 검색어
        /// </summary>
        public string SearchKeyword { get; set; }

        /// <summary>
        /// Vue.js 페이지 상대경로
        /// </summary>
        protected override string VuePageRelativePath => "Controls/Vessel/Vessel.html";

        /// <summary>
        /// 선박 선택 미리보기 이벤트
        /// </summary>
        public event EventHandler<int> OnVesselSelected;

        /// <summary>
        /// 선박 패스 변경 이벤트를 구독합니다.
        /// </summary>
        protected override void SubscribeToPathChanges()
        {
            // The base subscriptions come first; this panel adds only the vessel path event.
            base.SubscribeToPathChanges();
            ServiceLoader.Default.OnVesselPathChangedEvent += OnVesselPathChanged;
        }

        /// <summary>
        /// 선박 패스 변경 이벤트 구독을 해제합니다.
        /// </summary>
        protected override void UnsubscribeFromPathChanges()
        {
            // Must remove the same handler added on subscribe, or the panel keeps receiving path
            // changes after it is gone.
            base.UnsubscribeFromPathChanges();
            ServiceLoader.Default.OnVesselPathChangedEvent -= OnVesselPathChanged;
        }

        /// <summary>
        /// 선박 패스가 변경되었을 때 처리합니다.
        /// </summary>
        /// <param name="sender">이벤트 소스</param>
        /// <param name="e">이벤트 인수</param>
        private Task OnVesselPathChanged(object sender, (string OldVesselPath, string NewVesselPath) e)
        {
            // Path changes may be raised off the UI thread, and WebView2 must be touched on its
            // dispatcher, so the message is posted through it. Nothing is awaited, hence the
            // completed task.
            UiDispatcher.RunInDispatcher(() => PostVesselMessage("VesselPathChanged"));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Vue.js 페이지 URL을 생성합니다.
        /// </summary>
        private string BuildPageUrl()
        {
            var queryParams = QueryString.Create(GetUrlParams());
            // The query string is appended to the relative path before combining, so the page file
            // and its parameters form one last segment under the agent directory.
            return Path.Combine(Directories.Agent, $"{VuePageRelativePath}{queryParams}");
        }

        /// <summary>
        /// URL 파라미터를 생성합니다.
        /// </summary>
        private Dictionary<string, string> GetUrlParams()
        {
            var dic = new Dictionary<string, string>();
            // The theme name is passed to the page so its DevExpress styling follows the app's
            // light or dark setting.
            dic.Add("DevExpressTheme", CurrentUserProvider.Current.IsLightTheme ? "LightGray" : "Office2019Black");

            if (SelectionMode)
            {
                dic.Add("mode", "select");
            }

            // An empty keyword is left out of the query rather than sent as an empty value.
            if (!SearchKeyword.IsNullOrEmpty())
            {
                dic.Add("searchKeyword", SearchKeyword);
            }

            if (!string.IsNullOrEmpty(CardShipId))
            {
                dic.Add("cardShipId", CardShipId);
            }

            return dic;
        }

        /// <summary>
        /// 목록을 새로고침합니다.
        /// </summary>
        public void Refresh()
        {
            PostVesselMessage("Refresh");
        }

        /// <summary>
        /// 선박 메시지를 전송합니다.
        /// </summary>
        private void PostVesselMessage(string type)
        {
            var obj = new VesselWebMessageObj();
            obj.Type = type;
            var msg = JsonSerializer.Serialize(obj);
            WebView.PostWebMessageAsJson(msg);
        }

        /// <summary>
        /// 웹 요청을 처리합니다.
        /// </summary>
        /// <param name="param">웹 API 파라미터</param>
        /// <returns>비동기 API 결과</returns>
        public override async Task<ApiResult> DispatchAsync(ApiParams param)
        {
            var method = param.Action;

            if (emailHandler.CanHandle(param))
            {
                return await emailHandler.HandleAsync(param);
            }

            // Email requests are checked first, so a method name the email handler accepts never
            // reaches the vessel cases below; unknown names fall through to the vessel handler.
            return method switch
            {
                "VesselEditHandler" => EditVessel(param),
                "VesselSelectHandler" => SelectVessel(param),
                "EmailCreateCardHandler" => CreateCard(param),
                _ => await vesselHandler.Run(param)
            };
        }

        /// <summary>
        /// 선박 정보를 편집합니다.
        /// </summary>
        private ApiResult EditVessel(ApiParams param)
        {
            // 웹에서 요청이 들어오면 데이터 편집화면을 띄운다.
            var editRequest = RequestBinder.Bind<EditRequestObj>(param.Data);

            // Only the "report" template type opens an editor; any other type still answers
            // success with no UI.
            if (editRequest.TemplateType == "report")
            {
                UiDispatcher.RunInDispatcher(() =>
                {
                    VesselDataEditorForm.OpenTonnageForm(
                        editRequest.VesselId.Value,
                        editRequest.ImoNumber,
                        editRequest.VesselName,
                        OwnerWindowResolver.Resolve(this));
                });
            }

            return ApiResult.Success();
        }

        /// <summary>
        /// 선박을 선택합니다.
        /// </summary>
        private ApiResult SelectVessel(ApiParams param)
        {
            var vesselRequest = RequestBinder.Bind<VesselRequestObj>(param.Data);

            // The id is read on the calling thread, so a missing id throws here rather than inside
            // the dispatcher callback.
            var vesselId = vesselRequest.VesselId.Value;
            UiDispatcher.RunInDispatcher(() =>
            {
                OnVesselSelected?.Invoke(this, vesselId);
            });

            return ApiResult.Success();
        }

        /// <summary>
        /// 카드를 생성합니다.
        /// </summary>
        private ApiResult CreateCard(ApiParams param)
        {
            var cardRequest = RequestBinder.Bind<CardRequestObj>(param.Data);

            // The load and confirm run later on the dispatcher, so the web call returns success
            // before the vessel is fetched or the user answers.
            UiDispatcher.RunInDispatcherAsync(async () =>
            {
                await SelectVesselAsync(cardRequest.VesselId);
            });

            return ApiResult.Success();
        }

        /// <summary>
        /// 선박을 불러와 카드 생성 마법사를 엽니다.
        /// </summary>
        private async Task SelectVesselAsync(int vesselId)
        {
            var svc = MessagesExtension.GetService<LanvaNo.ViewModel.Vessel.VesselManagerVM>();
            var loaded = await svc.GetVessel(vesselId);
            TonnageItem vessel = VesselTonnageCardFactory.Create(loaded, OwnerWindowResolver.Resolve(this)) as TonnageItem;

            // A null here means the factory produced nothing or something other than a tonnage
            // item; in that case no prompt and no wizard appear.
            if (vessel is not null)
            {
                // Both answers go on to the wizard: Yes with the card's particulars, No with the
                // vessel's original ones, as the prompt says.
                if (MessageBoxDialogHelper.Confirm(OwnerWindowResolver.Resolve(this), "현재 선박제원을 선사에서 받은 제원으로 변경 후 사용하시겠습니까?\r\n\r\n아니요를 누르시면 원래 제원으로 진행합니다."))
                {
                    WizardForm.OpenWizardForm(
                        MainWindowProvider.GetMainWindow(),
                        vessel.ImoNumber,
                        vessel.VesselNameKrEn,
                        vessel.VesselId);
                }
                else
                {
                    WizardForm.OpenWizardForm(MainWindowProvider.GetMainWindow(), loaded.Imo, loaded.VesselName, loaded.Id);
                }
            }
        }
    }
}
