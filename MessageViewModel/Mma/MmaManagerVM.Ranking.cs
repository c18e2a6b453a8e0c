using Jaldevo.Geo.Types;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types.Area;
using LanvaNo.Types.Mma;
using LanvaNo.Types.Mma.Ranking;
using LanvaNo.ViewModel.Area;
using LanvaNo.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>
    /// The tonnage ranking: tonnage cards ranked against a cargo voyage (its loading ports, laycan
    /// and quantity) by their ballast days to the nearest loading port. The ballast leg is the
    /// great-circle distance between the ports' positions (the areas' ports; the distance program
    /// can't be had here), sailed at the card's ballast speed (full, else eco).
    /// </summary>
    public partial class MmaManagerVM
    {
        private const double EarthRadiusNm = 3440.065;

        /// <summary>The route options that the page saved, as it sent them.</summary>
        public RankingRouteOptions RankingRouteOptions { get; set; } = new RankingRouteOptions();

        /// <summary>The cargo voyage that tonnage is ranked against.</summary>
        public class RankingVoyage
        {
            public List<AreaItem> LoadingPorts { get; set; } = new List<AreaItem>();
            public DateTime? LayDay { get; set; }
            public DateTime? CancelDay { get; set; }
            public int Quantity { get; set; }

            public static RankingVoyage From(CargoRecord cargo) => new RankingVoyage
            {
                LoadingPorts = cargo.LoadingPort, LayDay = cargo.LayDay, CancelDay = cargo.CancelDay, Quantity = Math.Max(cargo.QuantityMin, cargo.QuantityMax),
            };

            public static RankingVoyage From(MmaTonnageRankingFilter filter) => new RankingVoyage
            {
                LoadingPorts = filter.LoadingPortList.ToList(), LayDay = filter.LayDay, CancelDay = filter.CancelDay,
                Quantity = filter.QuantityItem?.Minimum ?? filter.QuantityItem?.Maximum ?? 0,
            };
        }

        /// <summary>Why the voyage can't rank tonnage (no loading port of a known position, no laycan); null when it can.</summary>
        public RankingBlockReason? GetRankingBlockReason(RankingVoyage voyage, AreaManagerVM areas)
            => !voyage.LoadingPorts.Any(p => PositionOf(p, areas) != null) ? RankingBlockReason.NoLoadingPort
                : voyage.LayDay == null ? RankingBlockReason.NoLaycan : (RankingBlockReason?)null;

        /// <summary>
        /// The cards ranked by ballast days (fewest first; the best scores 100, the others the
        /// share of its days to theirs), and those that can't be ranked with why: an open port of
        /// no known position, no open date, no DWT or too little for the quantity, no ballast
        /// speed, or an arrival after the cancelling day.
        /// </summary>
        public RankingResult RankTonnage(RankingVoyage voyage, IEnumerable<MmaTonnageRecordWithMail> cards, AreaManagerVM areas)
        {
            var result = new RankingResult();
            var loading = voyage.LoadingPorts.Select(p => PositionOf(p, areas)).Where(p => p != null).ToList();
            var ready = new List<(int CardId, double Days)>();
            foreach (var card in cards)
            {
                var open = card.OpenArea.Select(a => PositionOf(a, areas)).FirstOrDefault(p => p != null);
                var speed = card.FullSpeed?.Ballast > 0 ? card.FullSpeed.Ballast : card.EcoSpeed?.Ballast ?? 0;
                var reasons = new List<RankingBlockReason>();
                if (open == null)
                    reasons.Add(RankingBlockReason.NoOpenArea);
                if (card.OpenDateStart == null)
                    reasons.Add(RankingBlockReason.NoOpenDate);
                if (card.Dwt <= 0)
                    reasons.Add(RankingBlockReason.NoDwt);
                else if (card.Dwt < voyage.Quantity)
                    reasons.Add(RankingBlockReason.InsufficientDwt);
                if (speed <= 0)
                    reasons.Add(RankingBlockReason.NoSpeedAndConsumption);
                if (reasons.Count == 0 && loading.Count > 0)
                {
                    var days = loading.Min(p => Distance(open, p)) / (speed * 24);
                    if (card.OpenDateStart.Value.AddDays(days) > (voyage.CancelDay ?? voyage.LayDay))
                        reasons.Add(RankingBlockReason.CannotMeetLaycan);
                    else
                        ready.Add((card.Id, days));
                }
                if (reasons.Count > 0)
                    result.Unavailable.Add(new UnavailableCard
                    {
                        CardId = card.Id, BlockReasons = reasons,
                        SpeedTypeFailures = new RankingSpeedTypeFailures { Full = !(card.FullSpeed?.Ballast > 0), Eco = !(card.EcoSpeed?.Ballast > 0) },
                    });
            }
            var best = ready.Select(r => r.Days).DefaultIfEmpty(0).Min();
            result.Ranked = ready.OrderBy(r => r.Days).ThenBy(r => r.CardId).Select((r, i) => new RankPosition
            {
                CardId = r.CardId, Rank = i + 1, RelativeScore = r.Days <= 0 ? 100 : (int)Math.Round(100 * best / r.Days),
            }).ToList();
            return result;
        }

        /// <summary>The cards ranked again with one of them, and that card's place or why it can't be ranked.</summary>
        public RankingCardRecalculationResult RecalculateRankingCard(RankingVoyage voyage, IEnumerable<MmaTonnageRecordWithMail> cards, int cardId, AreaManagerVM areas)
        {
            var ranking = RankTonnage(voyage, cards, areas);
            return new RankingCardRecalculationResult
            {
                RankPositions = ranking.Ranked,
                RankedCard = ranking.Ranked.FirstOrDefault(p => p.CardId == cardId),
                UnavailableCard = ranking.Unavailable.FirstOrDefault(u => u.CardId == cardId),
            };
        }

        /// <summary>The tonnage cards that the ranking filter admits (vessel name, build year, sender, account, days since the mail).</summary>
        public async Task<List<MmaTonnageRecordWithMail>> GetRankingFilterTonnageCards(MmaTonnageRankingFilter filter, bool starred, bool hasMemo)
            => (await Manager.Service.GetCardsAsync<MmaTonnageRecordWithMail>("Tonnage")).Where(c =>
                (string.IsNullOrEmpty(filter.VesselName) || (c.VesselName ?? string.Empty).IndexOf(filter.VesselName, StringComparison.OrdinalIgnoreCase) >= 0)
                && (filter.Built == null || c.Built >= filter.Built)
                && (string.IsNullOrEmpty(filter.SenderMail) || string.Equals(c.SenderMail, filter.SenderMail, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(filter.MailAccountSid) || c.MailAccountSid == filter.MailAccountSid)
                && (filter.SentWithin == null || c.Sent >= DateTime.Now.AddDays(-filter.SentWithin.Value))
                && (!starred || c.Starred) && (!hasMemo || !string.IsNullOrEmpty(c.Memo))).ToList();

        /// <summary>The tonnage cards of a ranking's page, in rank order (the cards that can't be ranked after them).</summary>
        public class RankingTonnagePage
        {
            public List<MmaTonnageRecordWithMail> Table { get; set; } = new List<MmaTonnageRecordWithMail>();
        }

        /// <summary>Where the last ranking page stands: its number, the pages and the cards.</summary>
        public class RankingPageParam
        {
            public int PageNumber { get; set; }
            public int PageCount { get; set; }
            public int TotalCount { get; set; }
        }

        /// <summary>The paging of the last ranking page loaded.</summary>
        public RankingPageParam PageParam { get; private set; } = new RankingPageParam();

        /// <summary>The saved ranking filter's cards ranked against its voyage, and a page of them (pages count from 1; no page size: all).</summary>
        public async Task<(RankingResult, RankingTonnagePage)> LoadSearchByRankingCardViewMail(int filterId, int pageNumber, int fetchCount, AreaManagerVM areas)
            => await LoadRankingPage(await GetMmaTonnageRankingFilter(filterId), pageNumber, fetchCount, areas);

        /// <summary>As LoadSearchByRankingCardViewMail, for a ranking filter that the page sends (its JSON) and that isn't saved.</summary>
        public Task<(RankingResult, RankingTonnagePage)> LoadSearchByTonnageRankingCardViewMail(string filterData, int pageNumber, int fetchCount, AreaManagerVM areas)
            => LoadRankingPage(JsonConvert.DeserializeObject<MmaTonnageRankingFilter>(filterData), pageNumber, fetchCount, areas);

        private async Task<(RankingResult, RankingTonnagePage)> LoadRankingPage(MmaTonnageRankingFilter filter, int pageNumber, int fetchCount, AreaManagerVM areas)
        {
            var cards = await GetRankingFilterTonnageCards(filter, false, false);
            var ranking = RankTonnage(RankingVoyage.From(filter), cards, areas);
            var order = ranking.Ranked.Select(r => r.CardId).Concat(ranking.Unavailable.Select(u => u.CardId)).ToList();
            var size = fetchCount > 0 ? fetchCount : Math.Max(order.Count, 1);
            PageParam = new RankingPageParam { PageNumber = Math.Max(pageNumber, 1), PageCount = (order.Count + size - 1) / size, TotalCount = order.Count };
            var page = order.Skip((PageParam.PageNumber - 1) * size).Take(size).Select(id => cards.First(c => c.Id == id)).ToList();
            return (ranking, new RankingTonnagePage { Table = page });
        }

        /// <summary>The ranking's places of the page's cards, by rank (highest first when descending), and why the others can't be ranked.</summary>
        public Task<RankingResult> RecalculateMoveFilterCardSorting(string orderDirection, RankingResult ranking, RankingTonnagePage page)
        {
            var ids = page.Table.Select(c => c.Id).ToList();
            var ranked = ranking.Ranked.Where(r => ids.Contains(r.CardId)).OrderBy(r => r.Rank).ToList();
            if (string.Equals(orderDirection, "Descending", StringComparison.OrdinalIgnoreCase))
                ranked.Reverse();
            return Task.FromResult(new RankingResult { AppliedRoutePorts = ranking.AppliedRoutePorts, Ranked = ranked, Unavailable = ranking.Unavailable.Where(u => ids.Contains(u.CardId)).ToList() });
        }

        /// <summary>Saves the ranking filter: a new one without an id, else the one of that id (the card database's procedures).</summary>
        public async Task<MmaTonnageRankingFilter> SaveTonnageRankingFilter(MmaTonnageRankingFilter filter)
            => (await JaldevoDb.ExecProcsync<CallFilterObj<MmaTonnageRankingFilter>>(filter.Id == null
                ? new CallTonnageRankingInsertFilterProcObj { UID_PERSON = MessageCore.User.Current?.UserLoginID, FILTER = JsonConvert.SerializeObject(filter) }
                : new CallTonnageRankingUpdateFilterProcObj { UID_FLT = filter.Id, FILTER = JsonConvert.SerializeObject(filter) })).Res;

        /// <summary>A port's position: by its id among the areas' ports, else by its name.</summary>
        private static GeoPoint PositionOf(AreaItem area, AreaManagerVM areas)
        {
            if (area == null || area.Type != AreaType.Port)
                return null;
            var port = areas.Ports.FirstOrDefault(p => area.Id != null ? p.Id == area.Id : string.Equals(p.Name, area.Name?.Trim(), StringComparison.OrdinalIgnoreCase));
            return port == null ? null : new GeoPoint(port.Latitude, port.Longitude);
        }

        /// <summary>The great-circle distance between two positions, in nautical miles.</summary>
        private static double Distance(GeoPoint a, GeoPoint b)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(Rad(b.Longitude - a.Longitude) / 2), 2);
            return 2 * EarthRadiusNm * Math.Asin(Math.Sqrt(h));
        }
    }
}
