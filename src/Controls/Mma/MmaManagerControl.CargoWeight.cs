/*
 * Loads the linked card codes into the grid, refreshes single cards after status or tonnage
 * changes, and runs the weight-update programs for selected cards. The request handlers fetch card
 * data asynchronously, then apply any UI change through WindowUtil.SafeInvoke and return an empty
 * ApiResult. Both weight handlers run the same steps in order: Init, selected-count check, load
 * MAMD data, then UpdateMamdData. If either check fails, they stop early and load no data.
 */
using DevExpress.Xpf.Grid;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using LanvaNo.Api.Apps.Mma;
using LanvaNo.Common;
using LanvaNo.CommonControls;
using LanvaNo.Controls.Cards;
using LanvaNo.Controls.Cards.Cargo;
using LanvaNo.TgLinkSender;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows.Mma;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BaseControl, ICargoWeightControl
    {
        private async void loadDataControl()
        {
            // Uses the control's current mail account, card and AIS filters, and user area as the
            // query.
            var codesAisCards = await WebClient.GetInstance().GetMmaLinkAisCodesAsync(mailAccount, cardFilter, aisFilter, userArea);
            if (codesAisCards.IsFail())
                AlertHelper.ShowWarning(this, TK.MESSAGE_CANNOT_LOAD_DATA);
            else
                loadMmaCards(codesAisCards.Data, codesAisCards.Data.Select(c => c.Item1).ToList());

            // Runs whether or not the load failed, so the card kind filter is refreshed on both
            // paths.
            WindowUtil.SafeInvokeControl(this, () => CardMenu.loadRefInCardKindFilter());

            await waitingPlaneRowControl();
        }

        private async Task<ApiResult> updateCardStatus(AppApiRequest param)
        {
            var card = await loadMmaCardDataAsync(param);
            WindowUtil.SafeInvoke(() => dataControl.UpdateMmaCard(card));
            return new ApiResult();
        }

        private async Task<ApiResult> loadTonnageCard(AppApiRequest param, string host)
        {
            var card = await loadMmaCardDataAsync(param);
            // The cast requires the loaded card to hold a TonnageItem; any other type throws
            // InvalidCastException.
            var tonnageCard = (TonnageItem)card.Card;
            WindowUtil.SafeInvoke(() =>
            {
                dataControl.LoadTonnageCard(tonnageCard);
                // The text built from the host and tonnage card by UpdateTandTCard is shown in the
                // zoom editor.
                ZoomTextEditor(TelegramLinkSender.UpdateTandTCard(host, tonnageCard));
            });
            return new ApiResult();
        }

        public void CargoWeightBlur()
        {
            ((ICargoWeightControl)dataControl).CargoWeightBlur();
        }

        private async Task<ApiResult> runMamdProgram(List<MmaCardKeyObj> selectedCards, Func<Task<MamdData>> loadMamdData)
        {
            var window = WindowUtil.GetOwner(this);
            var program = new MmaUpdateWeightProgram();
            if (!program.Init(window)) return new ApiResult();
            if (!program.CheckSelectedCount(window, selectedCards.Count)) return new ApiResult();

            // The data is loaded only after both checks pass.
            var mamdData = await loadMamdData.Invoke();
            LoadMamdDataHelper.UpdateMamdData(program, mamdData);
            return new ApiResult();
        }

        private async Task<ApiResult> updateTonnageCardStatus(AppApiRequest param, string host)
        {
            var card = await loadMmaCardDataAsync(param);
            var tonnageCard = (TonnageItem)card.Card;
            WindowUtil.SafeInvoke(() =>
            {
                // Stamps the ranking date with local time before the card is passed to
                // UpdateTonnageCard.
                tonnageCard.LastRankingDate = DateTime.Now;
                dataControl.UpdateTonnageCard(tonnageCard, host);
            });
            return new ApiResult();
        }

        private async Task<ApiResult> updateWeightWithMatched(AppApiRequest param)
        {
            var request = JsonConvert.DeserializeObject<MmaRankingMatchedDataRequestObj>(param.Data);
            var window = WindowUtil.GetOwner(this);
            var program = new MmaUpdateWeightWithMatchedProgram();
            if (!program.Init(window)) return new ApiResult();
            if (!program.CheckSelectedCount(window, request.Cards.Count)) return new ApiResult();

            // The request's CargoId is converted to a long for the view model lookup.
            var cargo = ViewModel.FindCargoItem(Convert.ToInt64(request.CargoId));
            if (cargo == null)
            {
                AlertHelper.ShowWarning(this, TK.MESSAGE_CARGO_NOT_FOUND);
                return new ApiResult();
            }

            // Each selected card is passed as a (CardCode, CardId) pair.
            var mamdData = await ViewModel.LoadMatchedMamdDataAsync(cargo, request.Cards.Select(c => (c.CardCode, c.CardId)));
            LoadMamdDataHelper.UpdateMamdData(program, mamdData);
            return new ApiResult();
        }
    }
}
