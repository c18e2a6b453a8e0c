using System;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Mma;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>The mail analysis tab's view model: the analysis and its counts.</summary>
    public partial class MmaManagerVM : ViewModelBase
    {
        public MmaManagerVM(MmaManager manager)
        {
            Manager = manager;
            Manager.CardsAnalyzed += (sender, result) => RaisePropertyChanged(AnalysisResultReady);
        }

        /// <summary>The changes that the tab tells its page of: cards read from a mail, the analysis stopped, its data imported.</summary>
        public const string AnalysisResultReady = "AnalysisResultReady", AnalysisFinished = "AnalysisFinished", DbRenewed = "DbRenewed";

        /// <summary>An analysis view model of its own, on the same server (a window's, not the master one).</summary>
        public MmaManagerVM() : this(new MmaManager(new MmaService()))
        {
        }

        public MmaManager Manager { get; }

        /// <summary>The options' page of the analysis accounts (MmaAccountOption), as the option store names it.</summary>
        public const string AccountOptionName = "MmaAccount";

        /// <summary>
        /// The analysis takes the accounts that the options' page keeps: now, and each time the
        /// page is saved.
        /// </summary>
        public MmaManagerVM FollowAnalyzedAccounts()
        {
            UseAnalyzedAccounts(LanvaNo.Types.Option.OptionStore.Load<LanvaNo.Types.Option.MmaAccountOption>(AccountOptionName));
            LanvaNo.Types.Option.OptionStore.Saved += (name, option) =>
            {
                if (name == AccountOptionName)
                    UseAnalyzedAccounts((LanvaNo.Types.Option.MmaAccountOption)option);
            };
            return this;
        }

        private void UseAnalyzedAccounts(LanvaNo.Types.Option.MmaAccountOption option)
        {
            Manager.AccountSids.Clear();
            Manager.AccountSids.AddRange(option.AnalyzedAccounts.Distinct());
        }

        /// <summary>The options' pages of the analysis' operation (AnalysisOption) and of the matching (MatchingOption).</summary>
        public const string OperationOptionName = "MmaOperation", MatchingOptionName = "MmaMatching";

        /// <summary>
        /// The tab and the matching window are told (TonnageThreadCriteriaChanged) each time the
        /// options' operation page is saved with another criterion for threading tonnage cards.
        /// </summary>
        public MmaManagerVM FollowThreadCriteria()
        {
            var criteria = LanvaNo.Types.Option.OptionStore.Load<LanvaNo.Types.Option.AnalysisOption>(OperationOptionName).TonnageThreadCriteria;
            LanvaNo.Types.Option.OptionStore.Saved += (name, option) =>
            {
                if (name != OperationOptionName || option is not LanvaNo.Types.Option.AnalysisOption saved || saved.TonnageThreadCriteria == criteria)
                    return;
                criteria = saved.TonnageThreadCriteria;
                TonnageThreadCriteriaChanged?.Invoke(this, EventArgs.Empty);
            };
            return this;
        }

        /// <summary>
        /// The ranges that the matching starts from, as the options' matching page keeps them: the
        /// DWT or quantity range in tonnes (the page's in thousands) and the date range in days.
        /// </summary>
        public (int DwtOrQuantityRange, int DateRange) GetMatchingRanges()
        {
            var option = LanvaNo.Types.Option.OptionStore.Load<LanvaNo.Types.Option.MatchingOption>(MatchingOptionName);
            return (option.DwtOrQuantityRange * 1000, option.DateRange);
        }

        /// <summary>The master analysis view model of the program.</summary>
        public static MmaManagerVM Instance => ViewModelSource.GetMasterViewModel<MmaManagerVM>();

        /// <summary>Raised when the bunker prices that the matching pages use changed.</summary>
        public event Action BunkerPricesChanged;

        /// <summary>Raised when the criteria that thread tonnage cards changed.</summary>
        public event EventHandler TonnageThreadCriteriaChanged;

        /// <summary>The vessel and the matched cards, with their data, for the estimator.</summary>
        public Task<LanvaNo.Model.Mma.MamdData> LoadEstimatorMamdData(string imoNo, int shipyardKey, IEnumerable<(string, int)> cards)
            => LoadMamdData(imoNo, shipyardKey, cards);

        /// <summary>The vessel and the matched cards, with their data, for the distance program.</summary>
        public async Task<LanvaNo.Model.Mma.MamdData> LoadMamdData(string imoNo, int shipyardKey, IEnumerable<(string, int)> cards)
        {
            var data = new LanvaNo.Model.Mma.MamdData { ImoNo = imoNo, ShipyardKey = shipyardKey };
            foreach (var (cardType, cardId) in cards)
                data.Cards.Add(new LanvaNo.Model.Mma.MamdCard { CardType = cardType, CardId = cardId, Card = await Manager.Service.GetCardAsync<Newtonsoft.Json.Linq.JObject>(cardType, cardId) });
            return data;
        }

        /// <summary>The running analysis, or null while it is stopped.</summary>
        public MmaManager MessagesAnalysisVM => Manager.IsAnalyzing ? Manager : null;

        public int MessageCount => Manager.MessageCount;

        public int IncomingMessageCount => Manager.IncomingMessageCount;

        #region filters (the card database's)

        public async Task<List<TcFilter>> GetAllTcFilters()
            => (await JaldevoDb.ExecProcsync<CallFilterObj<List<TcFilter>>>(new CallTcGetFiltersProcObj())).Res;

        public async Task<TcFilter> GetTcFilter(int id)
            => (await JaldevoDb.ExecProcsync<CallFilterObj<TcFilter>>(new CallTcGetFilterProcObj { UID_FLT = id })).Res;

        /// <summary>
        /// The filters of the company with whether each is in use and hidden: the stand-in server
        /// keeps the user's own filters only, each in use and shown.
        /// </summary>
        public async Task<List<(TcFilter, bool, bool)>> GetAllTcFilterListInCompany()
            => (await GetAllTcFilters()).Select(f => (f, true, false)).ToList();

        public async Task<List<MmaTonnageFilter>> GetAllMmaTonnageFilter()
            => (await JaldevoDb.ExecProcsync<CallFilterObj<List<MmaTonnageFilter>>>(new CallTonnageGetFiltersProcObj())).Res;

        public async Task<MmaTonnageFilter> GetMmaTonnageFilter(int id)
            => (await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(new CallTonnageGetFilterProcObj { UID_FLT = id })).Res;

        /// <summary>As GetAllTcFilterListInCompany, for the tonnage filters.</summary>
        public async Task<List<(MmaTonnageFilter, bool, bool)>> GetMmaTonnageFilterListInCompany()
            => (await GetAllMmaTonnageFilter()).Select(f => (f, true, false)).ToList();

        public async Task<MmaTonnageRankingFilter> GetMmaTonnageRankingFilter(int id)
            => (await JaldevoDb.ExecProcsync<CallFilterObj<MmaTonnageRankingFilter>>(new CallTonnageRankingGetFilterProcObj { UID_FLT = id })).Res;

        #endregion

        /// <summary>
        /// The group of an AIS ship type code, as the AIS standard groups them (20–29 wing in
        /// ground, 30–37 by activity, 40–49 high-speed craft, 50–58 special craft, 60–69
        /// passenger, 70–79 cargo, 80–89 tanker, 90–99 other); null for a code outside them.
        /// </summary>
        public AisVesselType? GetAisVesselTypeGroup(int shipType)
        {
            switch (shipType)
            {
                case >= 20 and <= 29: return AisVesselType.WingInGround;
                case 30: return AisVesselType.Fishing;
                case 31:
                case 32: return AisVesselType.Towing;
                case 33: return AisVesselType.Dredging;
                case 34: return AisVesselType.Diving;
                case 35: return AisVesselType.Military;
                case 36: return AisVesselType.Sailing;
                case 37: return AisVesselType.PleasureCraft;
                case >= 40 and <= 49: return AisVesselType.HighSpeedCraft;
                case 50: return AisVesselType.Pilot;
                case 51: return AisVesselType.SearchAndRescue;
                case 52: return AisVesselType.Tug;
                case 53: return AisVesselType.PortTender;
                case 54: return AisVesselType.AntiPollution;
                case 55: return AisVesselType.LawEnforcement;
                case 58: return AisVesselType.Medical;
                case >= 60 and <= 69: return AisVesselType.Passenger;
                case >= 70 and <= 79: return AisVesselType.Cargo;
                case >= 80 and <= 89: return AisVesselType.Tanker;
                case >= 90 and <= 99: return AisVesselType.Other;
                default: return null;
            }
        }

        /// <summary>Whether the user has had the free trial.</summary>
        public bool IsFreeTrialUsed { get; private set; }

        /// <summary>Asks the licence server for the free trial: its days, or why it was refused, and whom to contact.</summary>
        public async Task<(Result<int>, string)> GetFreeTrialAsync()
        {
            try
            {
                var trial = await Manager.Service.GetFreeTrialAsync();
                IsFreeTrialUsed = true;
                return (Result<int>.Success(trial.Days), trial.ContactEmailAddress);
            }
            catch (WebClientException ex)
            {
                return (Result<int>.Failure(ex.Message), null);
            }
        }

        public async Task<bool> StartAnalysisAsync()
        {
            var started = await Manager.StartAnalysisAsync();
            RaisePropertyChanged(nameof(MessagesAnalysisVM));
            if (!started)
                RaisePropertyChanged(AnalysisFinished);
            return started;
        }

        public void PauseAnalysis()
        {
            Manager.PauseAnalysis();
            RaisePropertyChanged(nameof(MessagesAnalysisVM));
            RaisePropertyChanged(AnalysisFinished);
        }
    }

    /// <summary>The master view models that the program made, by type, for the page handlers to find.</summary>
    public static class ViewModelSource
    {
        private static readonly System.Collections.Generic.Dictionary<System.Type, object> masters = new System.Collections.Generic.Dictionary<System.Type, object>();

        public static void SetMasterViewModel<T>(T viewModel) => masters[typeof(T)] = viewModel;

        public static T GetMasterViewModel<T>() => masters.TryGetValue(typeof(T), out var viewModel) ? (T)viewModel : default;
    }
}
