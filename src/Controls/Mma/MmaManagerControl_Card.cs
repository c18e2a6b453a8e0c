/*
 * Handles card actions: each card handler loads a card's data and then acts on it on the UI
 * thread, either storing it as the current card or opening a tonnage edit or tonnage window.
 * Another handler sets up the MamdProgram window for the selected cards before loading and showing
 * its data. Every path that completes returns a new ApiResult, including early exits.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Windows.Mma;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl
    {
        private async Task<ApiResult> MmaCardUpdateProc(MmaManagerVM.MmaCardData param)
        {
            var card = await LoadCardDataAsync(param);

            // Dispatcher.Invoke runs the assignment synchronously on the UI thread, whatever
            // thread the await resumed on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.card = card;
            });
            return new ApiResult();
        }

        private async Task<ApiResult> MmaCardAjostUpdateProc(MmaManagerVM.MmaCardData param, string host)
        {
            var card = await LoadCardDataAsync(param);
            // The cast expects the loaded card item to be a TonnageItem; any other type throws
            // InvalidCastException here.
            var tonnageCard = (TonnageItem)card.CardItem;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OpenTonnageEditWindow(tonnageCard, host);
            });
            return new ApiResult();
        }

        private async Task<ApiResult> MmaCardMatchInfoRefreshProc(MmaManagerVM.MmaCardData param, string host)
        {
            var card = await LoadCardDataAsync(param);
            var tonnageCard = (TonnageItem)card.CardItem;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OpenTonnageWindow(tonnageCard, host);
            });
            return new ApiResult();
        }

        private async Task<ApiResult> ComfleteCardUpdateProc()
        {
            var parent = Window.GetWindow(this);
            MamdProgram program = MamdProgram.GetProgram();

            // If either window step returns false, the handler stops with an empty ApiResult and
            // no data is loaded.
            if (!MamdProgram.InitializeMamdWindow(program, parent)) return new ApiResult();
            if (!MamdProgram.ActivateMamdWindow(program, parent, this.selectedCards.ToList())) return new ApiResult();

            // The loadMamdData delegate runs only after the window has been initialized and
            // activated.
            var mamdData = await loadMamdData.Invoke();

            MamdWindowCommand.ShowMamd(program, mamdData);
            return new ApiResult();
        }
    }
}
