using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Card.Records;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Mma.Records.Tc;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Mma;

/// <summary>A card asked for by the page; ReleaseCard lets go of it as the current card.</summary>
internal class MmaDataRequestObj
{
    public int? CardId { get; set; }
    public bool ReleaseCard { get; set; }
}

/// <summary>
/// A search around a tonnage card or a vessel: the card to match, the vessel's name (part of it)
/// for its history, and the DWT and date ranges of the matching (no DWT range: no limit).
/// </summary>
internal class VesselSearchParams
{
    public int? CardId { get; set; }
    public string? VesselName { get; set; }
    public int? DwtRange { get; set; }
    public int? DateRange { get; set; }
}

/// <summary>One opening of a vessel as a tonnage card told it.</summary>
internal class HistoryObj
{
    public int CardId { get; set; }
    public string? VesselName { get; set; }
    public int Dwt { get; set; }
    public string? OpenArea { get; set; }
    public DateTime? OpenDateStart { get; set; }
    public DateTime? OpenDateEnd { get; set; }
    public DateTime? Sent { get; set; }
}

/// <summary>The cards that matched, each with its kind and title.</summary>
internal class MmaMatchingResultObj : List<MmaMatchingCardObj>
{
}

/// <summary>A TC card with the mail text it was read from and its memo.</summary>
internal class TcCardDetailsObj
{
    public MmaTcCardObj? Card { get; set; }
    public string? Details { get; set; }
    public string? Memo { get; set; }

    public TcCardDetailsObj SetData(MmaTcRecordWithMail record)
    {
        Card = MmaTcCardObj.From(record);
        Details = record.Details;
        Memo = record.Memo;
        return this;
    }
}

/// <summary>
/// What the mail analysis page works on: the analysis (MmaManagerVM) and the cards that the
/// back-end's analysis made, read and saved through its service and handed to the page as its
/// objects.
/// </summary>
internal partial class MmaMainCore
{
    private const string TonnageKey = "Tonnage";
    private const string CargoKey = "Cargo";
    private const string TcKey = "Tc";

    private readonly MmaManagerVM viewModel;

    public MmaMainCore(MmaManagerVM viewModel)
    {
        this.viewModel = viewModel;
    }

    private MmaManager Manager => viewModel.Manager;

    private MmaService Service => Manager.Service;

    /// <summary>The tonnage card that the page has open, which the matching window matches.</summary>
    public int? CurrentCardId { get; private set; }

    public void Refresh() => CurrentCardId = null;

    public List<string> GetMailAccounts() => Manager.AccountSids;

    /// <summary>The analysed mails' ids, or null when none was analysed here.</summary>
    public List<string>? GetAllLocalMessageHead() => Manager.MessageCount > 0 ? Manager.AnalyzedSubjects.Keys.ToList() : null;

    public (MmaAnalysisStatus, string?, bool, bool) BuildStatus()
    {
        var status = Manager.IsAnalyzing ? MmaAnalysisStatus.Analyzing
            : Manager.StatusMessage != null ? MmaAnalysisStatus.Refused : MmaAnalysisStatus.Paused;
        return (status, Manager.StatusMessage, !Manager.IsAnalyzing, Manager.IsAnalyzing && Manager.IncomingMessageCount > 0);
    }

    #region cards

    public async Task<MmaTonnageCardObj> GetTonnageCard(int? id, bool release)
        => MmaTonnageCardObj.From(await GetRecord<MmaTonnageRecordWithMail>(TonnageKey, id, release));

    public async Task<MmaCargoCardObj> GetCargoCard(int? id, bool release)
        => MmaCargoCardObj.From(await GetRecord<MmaCargoRecordWithMail>(CargoKey, id, release));

    public async Task<MmaTcCardObj> GetTcCard(int? id, bool release)
        => MmaTcCardObj.From(await GetRecord<MmaTcRecordWithMail>(TcKey, id, release));

    private async Task<T> GetRecord<T>(string type, int? id, bool release) where T : CardRecord, new()
    {
        CurrentCardId = release || type != TonnageKey ? CurrentCardId : id;
        if (release && CurrentCardId == id)
            CurrentCardId = null;
        return id == null ? new T() : await Service.GetCardAsync<T>(type, id.Value) ?? throw new InvalidOperationException("The card no longer exists.");
    }

    public Task<MmaTonnageCardObj> SaveTonnageCard(MmaTonnageCardObj card)
        => SaveRecord<MmaTonnageRecordWithMail, MmaTonnageCardObj>(TonnageKey, card.Id, card.Read, card.Starred, r =>
        {
            r.VesselName = card.VesselName;
            r.Dwt = card.Dwt;
            r.Built = card.Built;
            r.OpenArea = card.OpenArea.Select(a => a.ToAreaItem()).ToList();
            r.OpenDateStart = card.OpenDateStart;
            r.OpenDateEnd = card.OpenDateEnd;
            // The rows as the card gives them: full first, eco second (MmaTonnageCardObj.From).
            card.SpeedConsumptions.ElementAtOrDefault(0)?.ApplyTo(r.FullSpeed, r.FullBunkerConsumption);
            card.SpeedConsumptions.ElementAtOrDefault(1)?.ApplyTo(r.EcoSpeed, r.EcoBunkerConsumption);
        }, MmaTonnageCardObj.From);

    public Task<MmaCargoCardObj> SaveCargoCard(MmaCargoCardObj card)
        => SaveRecord<MmaCargoRecordWithMail, MmaCargoCardObj>(CargoKey, card.Id, card.Read, card.Starred, r =>
        {
            r.CargoName = card.CargoName;
            r.QuantityMin = card.QuantityMin;
            r.QuantityMax = card.QuantityMax;
            r.LoadingPort = card.LoadingPort.Select(a => a.ToAreaItem()).ToList();
            r.DischargingPort = card.DischargingPort.Select(a => a.ToAreaItem()).ToList();
            r.LayDay = card.LayDay;
            r.CancelDay = card.CancelDay;
        }, MmaCargoCardObj.From);

    public Task<MmaTcCardObj> SaveTcCard(MmaTcCardObj card)
        => SaveRecord<MmaTcRecordWithMail, MmaTcCardObj>(TcKey, card.Id, card.Read, card.Starred, r =>
        {
            r.Account = card.Account;
            r.QuantityMin = card.QuantityMin;
            r.QuantityMax = card.QuantityMax;
            r.DeliveryArea = card.DeliveryArea.Select(a => a.ToAreaItem()).ToList();
            r.RedeliveryArea = card.RedeliveryArea.Select(a => a.ToAreaItem()).ToList();
            r.LayDay = card.LayDay;
            r.CancelDay = card.CancelDay;
            r.DurationMin = card.DurationMin;
            r.DurationMax = card.DurationMax;
        }, MmaTcCardObj.From);

    /// <summary>A card with an id changes that card (its mail and memo stay); without one it is a new card.</summary>
    private async Task<TObj> SaveRecord<T, TObj>(string type, int id, bool read, bool starred, Action<T> apply, Func<T, TObj> toObj) where T : CardRecord, new()
    {
        var record = id == 0 ? new T() : await Service.GetCardAsync<T>(type, id) ?? throw new InvalidOperationException("The card no longer exists.");
        apply(record);
        record.Read = read;
        record.Starred = starred;
        return toObj(await Service.SaveCardAsync(type, record));
    }

    #endregion

    #region search

    /// <summary>
    /// The tonnage cards that the filter admits (vessel name, sender, account, open dates and
    /// areas, DWT, build year, days since the mail) and that hold every word, newest mail first,
    /// a page of them (pages count from 1; no page size: all).
    /// </summary>
    public async Task<MmaSearchResultObj<MmaTonnageCardObj>> SearchTonnageCards(MmaTonnageFilter? filter, string[] words, MmaSearchRequestObj page)
    {
        static bool Holds(string? text, string? part) => string.IsNullOrEmpty(part) || (text ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        bool Admits(MmaTonnageRecordWithMail c) => filter == null
            || (Holds(c.VesselName, filter.VesselName)
                && (string.IsNullOrEmpty(filter.SenderMail) || string.Equals(c.SenderMail, filter.SenderMail, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(filter.MailAccountSid) || c.MailAccountSid == filter.MailAccountSid)
                && (filter.OpenDateStart == null || (c.OpenDateEnd ?? c.OpenDateStart) >= filter.OpenDateStart)
                && (filter.OpenDateEnd == null || c.OpenDateStart <= filter.OpenDateEnd)
                && (filter.OpenAreaList.Count == 0 || c.OpenArea.Any(a => filter.OpenAreaList.Any(f => string.Equals(f.Name, a.Name, StringComparison.OrdinalIgnoreCase))))
                && (filter.DwtItem?.Minimum == null || c.Dwt >= filter.DwtItem.Minimum)
                && (filter.DwtItem?.Maximum == null || c.Dwt <= filter.DwtItem.Maximum)
                && (filter.Built == null || c.Built >= filter.Built)
                && (filter.SentWithin == null || c.Sent >= DateTime.Now.AddDays(-filter.SentWithin.Value)));

        var found = (await Service.GetCardsAsync<MmaTonnageRecordWithMail>(TonnageKey))
            .Where(c => Admits(c) && (!page.Starred || c.Starred) && (!page.HasMemo || !string.IsNullOrEmpty(c.Memo))
                && words.All(w => Holds(c.VesselName, w) || Holds(c.Details, w) || c.OpenArea.Any(a => Holds(a.Name, w))))
            .OrderByDescending(c => c.Sent).ToList();
        var size = page.FetchCount > 0 ? page.FetchCount : Math.Max(found.Count, 1);
        var number = Math.Max(page.PageNumber, 1);
        return new MmaSearchResultObj<MmaTonnageCardObj>
        {
            TotalCount = found.Count,
            PageCount = (found.Count + size - 1) / size,
            PageNumber = number,
            Items = found.Skip((number - 1) * size).Take(size).Select(MmaTonnageCardObj.From).ToList(),
        };
    }

    #endregion

    #region tonnage history

    /// <summary>The names of the vessels of the tonnage cards that hold the given name.</summary>
    public async Task<List<string>> SearchHistoryVessels(VesselSearchParams search)
        => (await Service.GetCardsAsync<MmaTonnageRecordWithMail>(TonnageKey))
            .Select(c => c.VesselName)
            .Where(n => !string.IsNullOrEmpty(n) && n.IndexOf(search?.VesselName ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n).ToList();

    /// <summary>The vessel's openings, newest mail first.</summary>
    public async Task<List<HistoryObj>> SearchOpenHistories(VesselSearchParams search)
        => (await Service.GetCardsAsync<MmaTonnageRecordWithMail>(TonnageKey))
            .Where(c => string.Equals(c.VesselName, search?.VesselName, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(c => c.Sent)
            .Select(c => new HistoryObj
            {
                CardId = c.Id, VesselName = c.VesselName, Dwt = c.Dwt, OpenArea = string.Join(", ", c.OpenArea.Select(a => a.Name)),
                OpenDateStart = c.OpenDateStart, OpenDateEnd = c.OpenDateEnd, Sent = c.Sent,
            }).ToList();

    #endregion

    #region matching

    /// <summary>The cards that match the current tonnage card.</summary>
    public Task<MmaMatchingResultObj> GetMatchingCard()
        => CurrentCardId == null ? Task.FromResult(new MmaMatchingResultObj())
            : SearchMatchedCardList(new VesselSearchParams { CardId = CurrentCardId }, CargoKey);

    /// <summary>The cards of the target kind (cargo or TC) that match the search's tonnage card.</summary>
    public async Task<MmaMatchingResultObj> SearchMatchedCardList(VesselSearchParams search, string target = CargoKey)
    {
        var result = new MmaMatchingResultObj();
        if (search?.CardId == null)
            return result;
        if (target == TcKey)
        {
            foreach (var tc in await Service.MatchAsync<MmaTcRecordWithMail>(TonnageKey, search.CardId.Value, TcKey, search.DwtRange, search.DateRange))
                result.Add(ToMatchingCard(TcKey, tc.Account, MmaTcCardObj.From(tc), true, search));
        }
        else
        {
            foreach (var cargo in await Service.MatchAsync<MmaCargoRecordWithMail>(TonnageKey, search.CardId.Value, CargoKey, search.DwtRange, search.DateRange))
                result.Add(ToMatchingCard(CargoKey, cargo.CargoName, MmaCargoCardObj.From(cargo), true, search));
        }
        return result;
    }

    private static MmaMatchingCardObj ToMatchingCard(string type, string? title, object card, bool valid, VesselSearchParams? search = null)
        => new MmaMatchingCardObj
        {
            CardType = type,
            Title = title,
            Card = card,
            IsValidCard = valid,
            CannotMatchMessage = valid ? null : type == TonnageKey ? "The card has no DWT." : "The card has no quantity.",
            DwtOrQuantityRange = search?.DwtRange ?? 0,
            DateRange = search?.DateRange ?? 0,
        };

    #endregion
}

/// <summary>Where the analysis stands: running, paused, or refused (by the licence check).</summary>
internal enum MmaAnalysisStatus
{
    Paused,
    Analyzing,
    Refused,
}
