using Jaldevo.App.Web;
using LanvaNo.Model.Mma;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Windows.Mma;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace LanvaNo.Controls.Mma
{
    /// <summary>
    /// What the MMA tab's pieces leave to the program: its page, the way the page's requests go
    /// (the control's own method that the action names, else the MMA page's handler), and the
    /// card and analysis events that it follows while it is loaded.
    /// </summary>
    public partial class MmaManagerControl : IMmaPageHost
    {
        /// <summary>The MMA page's handler, which answers the requests that the control has no method for.</summary>
        private readonly MmaCardController mmaHandler = new MmaCardController();

        public MmaManagerControl()
        {
            DataContext = MmaManagerVM.Instance;
        }

        protected override string PageUrl => BuildPageUrl();

        /// <summary>Runs the main window's command on the tab: OpenModeRefresh shows the cards afresh.</summary>
        public void ExecuteCommand(string command, object parameter)
        {
            if (command == ControlViewModel.OpenModeRefresh)
                RefreshCards();
        }

        /// <summary>Tells the page of a notice (the main window's notices of the analysis).</summary>
        public void Notify(string messageType, object data) => PostMessage(messageType, data);

        private CardManager CardManager => MessagesExtension.GetService<CardPageVM>().CardManagerVM.CardManager;

        protected override void SubscribeCardEvents()
        {
            base.SubscribeCardEvents();
            CardManager.CardCreated += MmaManager_CardCreated;
            CardManager.CardLoadingStatusChanged += MmaManager_CardLoadingStatusChanged;
            if (ViewModel != null)
            {
                ViewModel.BunkerPricesChanged += ViewModel_BunkerPricesChanged;
                ViewModel.TonnageThreadCriteriaChanged += ViewModel_TonnageThreadCriteriaChanged;
            }
            SubscribeAnalysis();
            if (!firstOpenChecked)
            {
                firstOpenChecked = true;
                _ = CheckFirstOpen();
            }
        }

        /// <summary>Whether the tab has been opened: the import is offered on the first opening only.</summary>
        private bool firstOpenChecked;

        void IMmaPageHost.AskImportMma() => AskImportMma();

        protected override void DetachCardEvents()
        {
            base.DetachCardEvents();
            CardManager.CardCreated -= MmaManager_CardCreated;
            CardManager.CardLoadingStatusChanged -= MmaManager_CardLoadingStatusChanged;
            if (ViewModel != null)
            {
                ViewModel.BunkerPricesChanged -= ViewModel_BunkerPricesChanged;
                ViewModel.TonnageThreadCriteriaChanged -= ViewModel_TonnageThreadCriteriaChanged;
            }
            UnsubscribeAnalysis();
        }

        /// <summary>The analysis' card that the request names, with its mail and sender; null without one.</summary>
        private async Task<LanvaNo.Card.Records.CardRecord> LoadRequestedRecord(CardRequestObj card)
            => card?.CardId is int id ? await ViewModel.LoadCardRecord(NormalizeCardType(card.CardType), id) : null;

        /// <summary>Raises the tab's event for the card that the request names with the mail it was read from; false without such a card or mail.</summary>
        private async Task<ApiResult> RaiseCardMailEvent(CardRequestObj cardKey, EventHandler<(CardMailInfo info, ICardItem item)> handler)
        {
            var record = await LoadRequestedRecord(cardKey);
            if (record == null || !record.GetCardMailInfo().IsValid())
                return false;
            handler?.Invoke(this, (record.GetCardMailInfo(), LanvaNo.ViewModel.Card.CardManager.ToCardItem(record)));
            return true;
        }

        /// <summary>Hands the cards to the program when it is installed in a version that takes them and takes that many.</summary>
        private ApiResult OpenInProgram(MamdProgram program, MamdData mamdData)
        {
            if (!program.CheckSupported(HostWindow) || !program.CheckCardCount(HostWindow, mamdData.Cards.Count))
                return false;
            program.Open(mamdData);
            return true;
        }

        /// <summary>The selected cards with their data, for the estimator (no vessel named).</summary>
        private Task<MamdData> LoadSelectedMamdData(List<MmaCardKeyObj> cards)
            => ViewModel.LoadEstimatorMamdData(null, 0, cards.Select(card => (card.CardType, card.CardId)));

        public override Task<ApiResult> DispatchAsync(ApiParams param) => ExecuteApiRequest(param);

        /// <summary>The first dispatch's action names (MmaManagerControl.Out.cs's Run), before the methods they reach.</summary>
        private static readonly Dictionary<string, string> FirstActionNames = new Dictionary<string, string>
        {
            ["Open Option"] = nameof(OpenDwtOption),
            ["Select Area"] = nameof(SelectArea),
            ["Select Vessel"] = nameof(SelectVessel),
            ["Consume Area"] = nameof(ConsumePendingArea),
            ["Match Cards"] = nameof(MatchCards),
            ["Select Card"] = nameof(SelectCard),
            ["Close Matching Window"] = nameof(CloseMatchingWindow),
            ["Action @tonnage-ranking"] = nameof(TonnageRankingFilterToEstimator),
            ["Action @tonnage@"] = nameof(TonnageFilterToEstimator),
            ["Action @cargo@"] = nameof(CargoFilterToEstimator),
            ["Action @tc"] = nameof(TcFilterToEstimator),
        };

        /// <summary>
        /// Runs the control's method that the action names (a first dispatch's name, or the
        /// method's own in any case; it takes the request, the request and the host, or nothing),
        /// else hands the request to the MMA page's handler.
        /// </summary>
        private async Task<ApiResult> PostApplicationApiAsync(ApiParams param, IMessageHost host)
        {
            var action = FirstActionNames.TryGetValue(param.Action ?? string.Empty, out var name) ? name : param.Action;
            var method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => string.Equals(m.Name, action, StringComparison.OrdinalIgnoreCase)
                    && m.Name != nameof(ExecuteApiRequest) && m.Name != nameof(DispatchAsync) && m.Name != nameof(PostApplicationApiAsync)
                    && (m.ReturnType == typeof(ApiResult) || typeof(Task).IsAssignableFrom(m.ReturnType))
                    && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(
                        new[] { typeof(ApiParams), typeof(IMessageHost) }.Take(m.GetParameters().Length)));
            if (method == null)
                return await mmaHandler.Run(param);
            var arguments = new object[] { param, host }.Take(method.GetParameters().Length).ToArray();
            return await ApiCallContext.InvokeAsync(method, this, arguments);
        }
    }
}

namespace LanvaNo.Controls.Mma
{
    /// <summary>The commands that the main window runs on a tab's control.</summary>
    public static class ControlViewModel
    {
        public const string OpenModeRefresh = "OpenModeRefresh";
    }
}
