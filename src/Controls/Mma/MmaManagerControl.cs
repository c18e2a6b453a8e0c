using DevExpress.Xpf.Core;
using Ical.Net;
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Converters.Project;
using LanvaNo.Properties;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows.Mma;
using LanvaNo.Windows.Vessel;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static LanvaNo.Controls.Mma.MmaManagerControl;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        private ApiResult OpenDwtOption(ApiParams param, IMessageHost host)
        {
            // BeginInvoke queues the dialog and returns OK straight away; once the dialog closes,
            // the page is told to read its data again (the presets saved there).
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                MmaDwtOptionWindow.OpenAsDialog(host.HostWindow);
                Emit(MmaCardController.RefreshInitialDataMessage, null);
            });

            return ApiResult.Success();
        }

        /// <summary>The user picks one of his vessels (the vessel list over the host's window); the page gets it, or nothing when he cancels.</summary>
        private ApiResult SelectVessel(ApiParams param, IMessageHost host)
        {
            return ApiResult.Ok(VesselListWindow.Select(host.HostWindow));
        }

        private ApiResult SelectArea(ApiParams param,  IMessageHost host)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                var window = new AreaManagerWindow(true, host.HostWindow);
                // The chosen area is only stored here, not sent back. The page has to fetch it
                // later (ConsumePendingArea). A second selection before that overwrites the first.
                if (window.ShowDialog() == true)
                {
                    this.pendingArea = window.SelectedAreaItem;
                }
            });

            return ApiResult.Success();
        }

        /// <summary>
        /// Hands out the pending area once and then clears it. A second call, or a call before any
        /// selection, returns an OK result carrying null.
        /// </summary>
        private ApiResult ConsumePendingArea(ApiParams param)
        {
            var area = this.pendingArea;
            this.pendingArea = null;
            return ApiResult.Success(area);
        }

        private Task<ApiResult> MatchCards(ApiParams param)
        {
            var tcs = new TaskCompletionSource<ApiResult>();
            var body = param.To<CardRequestObj>();

            // The matching window opens on the dispatcher of the calling thread, on the requested
            // card; its page's requests run through this tab's. The task completes once it is open.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                CardMatchingWindow.Open(body.CardType, body.CardId.Value, HostWindow, PostApplicationApiAsync);
                // This is the only place the task completes. If the window throws before this
                // line, the caller waits forever.
                tcs.SetResult(ApiResult.Success());
            });

            return tcs.Task;
        }

        private ApiResult SelectCard(ApiParams param)
        {
            var body = param.To<CardRequestObj>();
            // The card is read on the request thread before dispatch; the open matching window
            // (if any) changes to it.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
            {
                CardMatchingWindow.ChangeCard(body.CardType, body.CardId.Value);
            });
            return ApiResult.Success();
        }

        private ApiResult CloseMatchingWindow(ApiParams param)
        {
            // Closing is queued and the call returns at once. The window may still be open when
            // the page receives OK.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)CardMatchingWindow.CloseOpened);
            return ApiResult.Success();
        }

        /// <summary>
        /// Each filter method below hands the cards selected under the filter to the estimator
        /// (MamdData carries the cards, not the filter).
        /// </summary>
        private async Task<ApiResult> TonnageRankingFilterToEstimator(ApiParams param)
        {
            var body = param.To<MmaFilterMamdRequestObj<MmaTonnageRankingFilterObj>>();

            return await OpenFilterDataInEstimator(
                body.SelectedCards,
                () => LoadSelectedMamdData(body.SelectedCards));
        }

        private async Task<ApiResult> TonnageFilterToEstimator(ApiParams param)
        {
            var body = param.To<MmaFilterMamdRequestObj<MmaTonnageFilterObj>>();

            return await OpenFilterDataInEstimator(
                body.SelectedCards,
                () => LoadSelectedMamdData(body.SelectedCards));
        }

        private async Task<ApiResult> CargoFilterToEstimator(ApiParams param)
        {
            var body = param.To<MmaFilterMamdRequestObj<MmaCargoFilterObj>>();

            return await OpenFilterDataInEstimator(
                body.SelectedCards,
                () => LoadSelectedMamdData(body.SelectedCards));
        }

        private async Task<ApiResult> TcFilterToEstimator(ApiParams param)
        {
            var body = param.To<MmaFilterMamdRequestObj<MmaTcFilterObj>>();

            return await OpenFilterDataInEstimator(
                body.SelectedCards,
                () => LoadSelectedMamdData(body.SelectedCards));
        }
    }
}
