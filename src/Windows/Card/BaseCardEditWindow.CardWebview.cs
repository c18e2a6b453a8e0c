/*
 * Builds the URL for the card edit page and routes API calls coming from that page. DoWithModel
 * checks the request path first for the close and vessel-selection APIs, then offers the request
 * to the area and DWT option handlers, and otherwise falls back to the base class. Subclasses can
 * add query parameters through AddUrlParams and react to a close request through
 * ApplyCloseRequest.
 */
using Jaldevo.App.Web;
using JaldevoApp.Base;
using JaldevoCore.Base;
using JaldevoCore.Util;
using LanvaNo.Business;
using LanvaNo.Commons;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Card;
using JaldevoCore.Misc;
using LanvaNo.Hub.Clients;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LanvaNo.Windows.Card
{
    /// <summary>
    /// カード編集画面用のベースクラスです。
    /// 全てのカード編集処理はこのクラスのサブクラスで管理します。
    /// </summary>
    /// <since>2025/06/25</since>
    /// <since>1.0.2</since>
    public abstract class BaseCardEditWindow : CardWebviewBaseWindow
    {
        // カードタイプ
        public CardType CardType => cardType;

        // カードID
        public int CardId => cardId;

        protected override string StartPath => HubConst.PAGE_CARD_EDIT;

        private string BuildPageUrl()
        {
            string url;
            var urlParams = new Dictionary<string, string>();
            // Detail mode maps to the detail view; every other mode opens the insert view.
            urlParams.Add(HubConst.QUERY_MODE, GetActualMode() == ActualMode.DETAIL ? ViewMode.DETAIL : ViewMode.INSERT);
            urlParams.Add(HubConst.QUERY_CARD_TYPE, CardType.ToString().ToLower());
            urlParams.Add(HubConst.QUERY_PARAM_MODE, modeParam);
            // A card ID of 0 is sent as an empty value rather than "0".
            urlParams.Add(HubConst.QUERY_CARD_ID, cardId == 0 ? string.Empty : $"{cardId}");
            // The current time changes on each build, so each URL differs.
            urlParams.Add(HubConst.QUERY_CLEAR_CACHE, DateTime.Now.ToString());

            // Subclass parameters are added after the common ones; Dictionary.Add throws if a
            // subclass reuses one of these keys.
            AddUrlParams(urlParams);
            url = SwitchXUrl(nameof(EntryPoint.DRIVER_LOCATION), BuildPageUrl(HubConst.PAGE_CARD_EDIT, urlParams));
            Debug.WriteLine($"Load: {url}");
            return url;
        }

        protected virtual void AddUrlParams(Dictionary<string, string> urlParams)
        {
        }

        public override async Task<ApiResult> DoWithModel(ApiParams param)
        {
            // Removes the API prefix so the rest can be compared with the API name constants.
            var api = param.Path.Replace(HubConst.API_PATH_PREFIX, string.Empty);
            if (api == HubConst.API_CLOSE_EDIT_WINDOW)
            {
                return CloseEditWindow(param);
            }
            if (api == HubConst.API_SELECT_VESSEL)
            {
                return await SelectVessel(param);
            }
            // The first handler that accepts the request answers it, so the order of these checks
            // matters.
            if (areaHandler.CanHandle(param))
            {
                return await areaHandler.Handle(param);
            }
            if (dwtOptionHandler.CanHandle(param))
            {
                return await dwtOptionHandler.Handle(param);
            }
            return await base.DoWithModel(param);
        }

        /// <summary>
        /// ドライバー位置の船舶情報を返します。
        /// </summary>
        /// <returns></returns>
        private Task<ApiResult> SelectVessel(ApiParams param)
        {
            // Runs the lookup through Invoke at Send priority and wraps the result in an already
            // completed task.
            return Task.FromResult(Invoke(() =>
            {
                var vessel = GetDriverLocationVessel();
                if (vessel == null)
                {
                    // If there is no vessel, the call still succeeds but returns no data.
                    return ApiResult.Success();
                }
                return ApiResult.SuccessData(vessel.ToApiObj());
            }, priority: DispatcherPriority.Send));
        }

        private ApiResult CloseEditWindow(ApiParams param)
        {
            // The body is parsed before any window work so that ApplyCloseRequest can use it.
            var body = ParseUtil.FromJson<CloseEditRequestObj>(param.Body);
            Invoke(() =>
            {
                if (IsModal())
                {
                    // In WPF, setting DialogResult closes a modal window. It is true only for
                    // INPUT_CLOSE.
                    DialogResult = body.CloseRequest == CloseRequest.INPUT_CLOSE;
                }
                else
                {
                    Close();
                }
            });
            ApplyCloseRequest(body);
            return ApiResult.Success();
        }

        /// <summary>
        /// Hook for subclasses, called after the close is requested. The default does nothing.
        /// </summary>
        internal virtual void ApplyCloseRequest(CloseEditRequestObj body)
        {
            // 個別カード側で実装
        }
    }
}
