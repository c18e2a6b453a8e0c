using DevExpress.Xpf.Core;
using Ical.Net;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Controls.Common;
using LanvaNo.Converters.Project;
using LanvaNo.Initializers.Project;
using LanvaNo.Managers.Scheduler;
using LanvaNo.Properties;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows.Area;
using LanvaNo.Windows.Calendar;
using LanvaNo.Windows.Deal;
using LanvaNo.Windows.Mma;
using LanvaNo.Windows.Voyage;
using LanvaNo.Widgets.Menifest;
using Jaldevo.SEAL.Pages;
using JaldevoCore.WebView;
using JaldevoMax.Connection;
using JaldevoMax.Connection.Mma;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using LanvaNo.Windows.Estimation;
using static LanvaNo.Controls.Mma.MmaManagerControl;
using LanvaNo.Windows.Mma.PannelControls;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        /// <summary>
        /// Dispatches one request from the hosted page. The area handler gets first refusal, so a
        /// method name it claims never reaches the switch below. Names missing from the switch fall
        /// through to the general handler.
        /// </summary>
        public async Task<ApiResult> Run(ApiParams param, IMessageHost host)
        {
            if (this.areaHandler.CanHandle(param))
            {
                return await this.areaHandler.Handle(param);
            }

            switch (param.Method)
            {
                case "Action Buoy":
                    return ApiParams.OkResult(this.ActionBuoy(param, host));
                case "Action Code":
                    return ApiParams.OkResult(this.ActionCode(param, host));
                case "Action MsgBox":
                    return ApiParams.OkResult(this.ActionMsgBox(host));
                case "Action Rect":
                    return ApiParams.OkResult(this.ActionRect(param, host));
                case "AR initialize":
                    return ApiParams.OkResult(this.ArInitialize(param, host));
                case "Close Area Menu":
                    return this.CloseAreaMenu(param);
                case "Open Option":
                    return OpenDwtOption(param, host);
                case "Select Area":
                    return SelectArea(param, host);
                case "Select Vessel":
                    return SelectVessel(host);
                case "Consume Area":
                    return ConsumePendingArea(param);
                case "Match Cards":
                    return await MatchCards(param);
                case "Select Card":
                    return SelectCard(param);
                case "Close Matching Window":
                    return CloseMatchingWindow(param);
                case "Action Area Case":
                    return ApiParams.OkResult(this.ActionAreaCase(param, host));
                case "Action Tool":
                    return ApiParams.OkResult(this.ActionTool(param, host));
                case "Init Time Limit":
                    return ApiParams.OkResult(this.InitTimeLimit(param));
                case "Action Limit":
                    return ApiParams.OkResult(this.ActionLimit(param, host));
                case "Action Port Limit":
                    return ApiParams.OkResult(this.ActionPortLimit(param, host));
                case "Action Open Page":
                    return ApiParams.OkResult(this.ActionOpenPage(param));
                case "Init Tc":
                    return this.InitTc(param);
                case "Action Tc":
                    return this.ActionTc(param, host);
                case "Loading Listing":
                    return ApiParams.OkResult(this.LoadingListing(param));
                case "Action Market":
                    return this.ActionMarket(param);
                case "Action Operation":
                    return ApiParams.OkResult(this.ActionOperation(param));
                case "Action Filter":
                    return ApiParams.OkResult(this.ActionFilter(param));
                case "Action File":
                    return ApiParams.OkResult(this.ActionFile(param, host));
                case "Action Widget Filter":
                    return ApiParams.OkResult(this.ActionWidgetFilter(param));
                case "Action Ship":
                    return ApiParams.OkResult(this.ActionShip(param));
                case "Action Directory":
                    return ApiParams.OkResult(this.ActionDirectory(param, host));
                case "Action Combo Box":
                    return ApiParams.OkResult(this.ActionComboBox(param, host));
                case "Action Estimation":
                    return ApiParams.OkResult(this.ActionEstimation(param, host));
                case "Action Ticket Window":
                    return ApiParams.OkResult(this.ActionTicketWindow(param, host));
                case "Action TC_Hire":
                    return this.ActionTcHire(param);
                case "Filter_To_Estimator_Estimation":
                    return this.FilterToEstimatorEstimation(param);
                case "Action @tonnage-ranking":
                    return await TonnageRankingFilterToEstimator(param);
                case "Action @tonnage@":
                    return await TonnageFilterToEstimator(param);
                case "Action @cargo@":
                    return await CargoFilterToEstimator(param);
                case "Action @tc":
                    return await TcFilterToEstimator(param);
                default:
                    return await this.mmaHandler.Handle(param);
            }
        }

        private ApiResult OpenDwtOption(ApiParams param, IMessageHost host)
        {
            // BeginInvoke queues the dialog and returns OK straight away. The page learns nothing
            // about what the user did in the option dialog.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                var window = new CardMatchingMaterialDesign3(host);
                window.ShowDialog();
            });

            return ApiParams.OkResult();
        }

        private ApiResult SelectArea(ApiParams param,  IMessageHost host)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                var window = new OperationalAreaMaterialDesign3(host);
                // The chosen area is only stored here, not sent back. The page has to fetch it
                // later with "Consume Area". A second selection before that overwrites the first.
                window.SelectArea = (area) =>
                {
                    this.pendingArea = area;
                };
                window.ShowDialog();
            });

            return ApiParams.OkResult();
        }

        private ApiResult SelectVessel(IMessageHost host)
        {
            // Unlike the other dialogs, this one runs synchronously through SealWindow.Dispatch.
            // The request returns the dialog's own Result, whatever that is after ShowDialog
            // closes.
            return SealWindow.Dispatch<ApiResult>(delegate
            {
                var w = new VesselSelectionDialog(host);

                w.ShowDialog();
                return w.Result;
            });
        }

        /// <summary>
        /// Hands out the pending area once and then clears it. A second call, or a call before any
        /// selection, returns an OK result carrying null.
        /// </summary>
        private ApiResult ConsumePendingArea(ApiParams param)
        {
            var area = this.pendingArea;
            this.pendingArea = null;
            return ApiParams.OkResult(area);
        }

        private Task<ApiResult> MatchCards(ApiParams param)
        {
            var tcs = new TaskCompletionSource<ApiResult>();

            // The dialog opens on the dispatcher of the calling thread. The returned task only
            // completes after ShowDialog returns, so the page's "Match Cards" call stays pending
            // until the user closes the matching window.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                var window = new CardMatchingMdi(this);
                window.ShowDialog();
                // This is the only place the task completes. If the window throws before this
                // line, the caller waits forever.
                tcs.SetResult(ApiParams.OkResult());
            });

            return tcs.Task;
        }

        private ApiResult SelectCard(ApiParams param)
        {
            var body = param.GetBody<CardRequestObj>();
            // The id is read on the request thread before dispatch, so only the int is captured. A
            // missing Card gives null, which is still assigned to SelectedCard.
            int? cardId = body.Card?.Id;
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                CardMatchingWindow.SelectedCard = cardId;
            });
            return ApiParams.OkResult();
        }

        private ApiResult CloseMatchingWindow(ApiParams param)
        {
            // Closing is queued and the call returns at once. The window may still be open when
            // the page receives OK.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)CardMatchingWindow.CloseOpened);
            return ApiParams.OkResult();
        }

        /// <summary>
        /// Each filter method below fills exactly one member of MmaSearchFilterObj from the
        /// request's CustomFilter and leaves the rest unset. The estimator can then tell which kind
        /// of filter arrived.
        /// </summary>
        private async Task<ApiResult> TonnageRankingFilterToEstimator(ApiParams param)
        {
            var body = param.GetBody<MmaFilterMamdRequestObj<MmaTonnageRankingFilterObj>>();

            return await SendFilterToEstimatorAsync(
                this,
                new MmaSearchFilterObj { TonnageRanking = body.CustomFilter },
                () => this.data());
        }

        private async Task<ApiResult> TonnageFilterToEstimator(ApiParams param)
        {
            var body = param.GetBody<MmaFilterMamdRequestObj<MmaTonnageFilterObj>>();

            return await SendFilterToEstimatorAsync(
                this,
                new MmaSearchFilterObj { Tonnage = body.CustomFilter },
                () => this.data());
        }

        private async Task<ApiResult> CargoFilterToEstimator(ApiParams param)
        {
            var body = param.GetBody<MmaFilterMamdRequestObj<MmaCargoFilterObj>>();

            return await SendFilterToEstimatorAsync(
                this,
                new MmaSearchFilterObj { Cargo = body.CustomFilter },
                () => this.data());
        }

        private async Task<ApiResult> TcFilterToEstimator(ApiParams param)
        {
            var body = param.GetBody<MmaFilterMamdRequestObj<MmaTcFilterObj>>();

            return await SendFilterToEstimatorAsync(
                this,
                new MmaSearchFilterObj { TcHire = new MmaTcHireFilterObj { Tc = body.CustomFilter } },
                () => this.data());
        }
    }
}
