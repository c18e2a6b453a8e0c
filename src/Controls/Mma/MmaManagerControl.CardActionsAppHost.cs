/*
 * Forwards card-related actions of the MMA manager as messages. Each private method wraps its
 * parameters and posts one MmaOperations action. Most post directly through
 * HttpRequestHelper.PostMsgAction, while three (report, unanalyzed cards, card editing) go through
 * PostAction along with the requesting IAppHost. Each returns the posting task's ApiResult to the
 * caller. GetRequestOwner picks a window to own a request, and InvokeWithValidMail runs a callback
 * only when a card's navigation flags allow it.
 */
using DevExpress.Utils.Extensions;
using Jaldevo.ApiParam.Message;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Model.Mma;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : IAppHost
    {
        /// <summary>
        /// Packs the selection and the loader delegate into one message parameter. The delegate is
        /// handed over without being called, so no MamdData is loaded here.
        /// </summary>
        private Task<ApiResult> OpenFilterDataInEstimator(List<MmaCardKeyObj> selectedCards, Func<Task<MamdData>> loadMamdData)
        {
            var param = new MessageMmaOpenFilterDataInEstimatorParam()
            {
                SelectedCards = selectedCards,
                LoadMamdData = loadMamdData
            };

            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.OpenFilterDataInEstimator, param);
        }

        private Task<ApiResult> RankingFilterToDistance(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.RankingFilterToDistance, param);
        }

        private Task<ApiResult> ShowMail(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.ShowMail, param);
        }

        private Task<ApiResult> ReplyCardMail(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.ReplyCardMail, param);
        }

        private Task<ApiResult> ForwardCardMail(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.ForwardCardMail, param);
        }

        private Task<ApiResult> ExportToCsv(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.ExportToCsv, param);
        }

        /// <summary>
        /// Unlike the direct posts, this passes the host on to PostAction along with the
        /// parameters.
        /// </summary>
        private Task<ApiResult> SendReport(ApiParams param, IAppHost host)
        {
            return PostAction(MessageActions.MmaOperations.SendReport, param, host);
        }

        private Task<ApiResult> SendUnanalyzedCards(ApiParams param, IAppHost host)
        {
            return PostAction(MessageActions.MmaOperations.SendUnanalyzedCards, param, host);
        }

        private System.Windows.Window GetRequestOwner(IAppHost host)
        {
            Window owner = WindowHelper.GetHostWindow(host as UIElement);
            // A hidden BaseWindow is not used as owner, and the window holding this control is
            // returned instead. Any other window, including one that is not a BaseWindow, is
            // returned as found.
            if (owner is BaseWindow window && !WindowHelper.IsWindowVisible(window))
            {
                return Window.GetWindow(this);
            }
            return owner;
        }

        private Task<ApiResult> SendUnanalyzedMails(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.SendUnanalyzedMails, param);
        }

        private void InvokeWithValidMail(MmaManagerVM.MmaCardData card, Action invoke)
        {
            // The callback runs only when NavigateFlags holds the value 0. For example, flags {0,
            // 2} invoke it, while {1, 2} or an empty list return without calling it.
            if (card.NavigateFlags.IsNullOrEmpty() || !card.NavigateFlags.Contains(0))
            {
                return;
            }
            invoke.Invoke();
        }

        private Task<ApiResult> SaveToCardManager(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.SaveToCardManager, param);
        }

        private Task<ApiResult> SaveToVesselManager(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.SaveToVesselManager, param);
        }

        /// <summary>
        /// Editing goes through PostAction with the host, as SendReport and SendUnanalyzedCards do.
        /// </summary>
        private Task<ApiResult> EditCard(ApiParams param, IAppHost host)
        {
            return PostAction(MessageActions.MmaOperations.EditCard, param, host);
        }

        private Task<ApiResult> ReplyToCardContact(ApiParams param)
        {
            return HttpRequestHelper.PostMsgAction(MessageActions.MmaOperations.ReplyToCardContact, param);
        }
    }
}
