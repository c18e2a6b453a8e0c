/*
 * Data shapes for the Mma web app: request objects that the client's JSON fills, and result
 * objects built from ranking and mail types. The static From and Create factories copy a domain
 * record field by field. Ranking results get each domain entry's card from a dictionary keyed by
 * card id. Unanalyzed mail is listed a page at a time, continuing from a received date and a mail
 * Sid.
 */
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Mma.Ranking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LanvaNo.Web.Apps.Mma
{
    /// <summary>
    /// A vessel's open period, with the areas where it opens.
    /// </summary>
    internal class MmaOpenHistoryObj
    {
        public int Id { get; set; }
        public DateTime OpenDateStart { get; set; }
        public DateTime OpenDateEnd { get; set; }
        public List<Area.AreaItemObj> OpenArea { get; set; } = new List<Area.AreaItemObj>();

        /// <summary>
        /// OpenArea on the source must not be null, since Select throws on a null sequence. The
        /// areas keep their order.
        /// </summary>
        public static MmaOpenHistoryObj From(Types.Mma.TonnageHistoryVesselOpenData openHistory)
        {
            return new MmaOpenHistoryObj
            {
                Id = openHistory.Id,
                OpenDateStart = openHistory.OpenDateStart,
                OpenDateEnd = openHistory.OpenDateEnd,
                OpenArea = openHistory.OpenArea.Select(Area.AreaItemObj.From).ToList()
            };
        }
    }

    /// <summary>
    /// Names one card by its type, with an optional id.
    /// </summary>
    internal class MmaMatchingCardRequestObj
    {
        public string CardType { get; set; }
        public int? CardId { get; set; }
    }

    /// <summary>
    /// A card offered for matching: whether it can be matched, the message shown when it cannot,
    /// and the range settings with their selectable Value/Text choices.
    /// </summary>
    internal class MmaMatchingCardObj
    {
        public string CardType { get; set; }
        public string Title { get; set; }
        public object Card { get; set; }
        public bool IsValidCard { get; set; }
        public string CannotMatchMessage { get; set; }
        public int DwtOrQuantityRange { get; set; }
        public int DateRange { get; set; }
        public string MatchingRange { get; set; }
        public List<MmaMatchingRangeObj> MatchingRanges { get; set; } = new List<MmaMatchingRangeObj>();
    }
    
    internal class MmaMatchingRangeObj
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A search request tied to one card, adding the ranges it is matched within.
    /// </summary>
    internal class MmaMatchedSearchRequestObj : MmaSearchRequestObj
    {
        public string CardType { get; set; }
        public int? CardId { get; set; }
        public int DwtOrQuantityRange { get; set; }
        public int DateRange { get; set; }
        public string MatchingRange { get; set; }
    }

    /// <summary>
    /// Identifies puts the request's own card first, but only when CardType is set. A null CardId
    /// becomes 0 and a null MatchedCards adds nothing. For example, CardType "A" with CardId null
    /// and two matched cards gives three keys, the first with id 0.
    /// </summary>
    internal class MmaMatchedDataRequestObj
    {
        public string CardType { get; set; }
        public int? CardId { get; set; }
        public List<MmaCardKeyObj> MatchedCards { get; set; }
        /// <summary>The vessel's IMO number and shipyard, which the programs take with the cards.</summary>
        public string ImoNo { get; set; }
        public int? ShipyardKey { get; set; }

        /// <summary>The card and the matched cards that the request names.</summary>
        public List<MmaCardKeyObj> Identifies()
            => new[] { new MmaCardKeyObj { CardType = CardType, CardId = CardId ?? 0 } }.Where(card => card.CardType != null)
                .Concat(MatchedCards ?? new List<MmaCardKeyObj>()).ToList();
    }

    /// <summary>
    /// A ranking filter together with the cards it is matched against.
    /// </summary>
    internal class MmaRankingMatchedDataRequestObj
    {
        public MmaTonnageRankingFilterObj Filter { get; set; }
        public List<MmaCardKeyObj> MatchedCards { get; set; }
    }

    /// <summary>
    /// A filter of any reference type T, paired with the cards picked from its results.
    /// </summary>
    internal class MmaFilterMamdRequestObj<T> where T : class
    {
        public T Filter { get; set; }
        public List<MmaCardKeyObj> SelectedCards { get; set; }
    }

    /// <summary>
    /// A matched search request that also carries the route options used for ranking.
    /// </summary>
    internal class MmaRankingRequestObj : MmaMatchedSearchRequestObj
    {
        public RankingRouteOptions RouteOptions { get; set; }
    }

    /// <summary>
    /// A tonnage ranking filter, narrowed further by the Starred and HasMemo flags.
    /// </summary>
    internal class MmaTonnageRankingFilterRequestObj
    {
        public MmaTonnageRankingFilterObj Filter { get; set; }
        public bool Starred { get; set; }
        public bool HasMemo { get; set; }
    }

    /// <summary>
    /// The filter request as it is run, with route options added.
    /// </summary>
    internal class MmaTonnageRankingFilterRunRequestObj : MmaTonnageRankingFilterRequestObj
    {
        public RankingRouteOptions RouteOptions { get; set; }
    }

    internal class MmaSaveRankingRouteOptionsRequestObj
    {
        public RankingRouteOptions RouteOptions { get; set; }
    }

    internal class MmaRankingBlockCheckObj
    {
        public RankingBlockReason? BlockReason { get; set; }
    }

    internal class MmaRankingResultObj
    {
        public RankingRoutePorts AppliedRoutePorts { get; set; }
        public List<MmaRankedTonnageObj> Ranked { get; set; } = new List<MmaRankedTonnageObj>();
        public List<MmaUnavailableTonnageObj> Unavailable { get; set; } = new List<MmaUnavailableTonnageObj>();
        public List<string> PricedBunkerNames { get; set; } = new List<string>();

        /// <summary>
        /// The cards dictionary must hold every CardId that appears in Ranked and Unavailable, or
        /// the indexer throws KeyNotFoundException. Entries keep the order of the result. The card
        /// objects are shared by reference, not copied, and the bunker name list is stored as
        /// passed.
        /// </summary>
        public static MmaRankingResultObj From(RankingResult result, Dictionary<int, MmaTonnageCardObj> cards, List<string> pricedBunkerNames) =>
            new MmaRankingResultObj
            {
                AppliedRoutePorts = result.AppliedRoutePorts,
                Ranked = result.Ranked.Select(x =>
                {
                    return MmaRankedTonnageObj.From(x, cards[x.CardId]);
                }).ToList(),
                Unavailable = result.Unavailable.Select(x => MmaUnavailableTonnageObj.From(x, cards[x.CardId])).ToList(),
                PricedBunkerNames = pricedBunkerNames
            };
    }

    internal class MmaRankedTonnageObj
    {
        public MmaTonnageCardObj Card { get; set; }
        public int Rank { get; set; }
        public int RelativeScore { get; set; }

        public double CostPerDay { get; set; }

        /// <summary>
        /// Pairs a rank position with its card, copying the rank, relative score and cost per day.
        /// </summary>
        public static MmaRankedTonnageObj From(RankPosition ranked, MmaTonnageCardObj card) =>
            new MmaRankedTonnageObj
            {
                Card = card,
                Rank = ranked.Rank,
                RelativeScore = ranked.RelativeScore,
                CostPerDay = ranked.CostPerDay
            };
    }

    internal class MmaUnavailableTonnageObj
    {
        public MmaTonnageCardObj Card { get; set; }
        public List<RankingBlockReason> BlockReasons { get; set; } = new List<RankingBlockReason>();
        public RankingSpeedTypeFailures SpeedTypeFailures { get; set; } = new RankingSpeedTypeFailures();

        /// <summary>
        /// The lists from the source replace the empty defaults, so a null in the source leaves the
        /// property null.
        /// </summary>
        public static MmaUnavailableTonnageObj From(UnavailableCard unavailable, MmaTonnageCardObj card) =>
            new MmaUnavailableTonnageObj
            {
                Card = card,
                BlockReasons = unavailable.BlockReasons,
                SpeedTypeFailures = unavailable.SpeedTypeFailures
            };
    }

    /// <summary>
    /// A ranking request for one tonnage card, carrying the rank positions already held so that
    /// only that card is worked out again.
    /// </summary>
    internal class MmaRankingCardRequestObj : MmaRankingRequestObj
    {
        public int? TonnageCardId { get; set; }
        public List<RankPosition> RankPositions { get; set; }
    }

    /// <summary>
    /// The filter-run form of the single-card request, with the same card id and prior rank
    /// positions.
    /// </summary>
    internal class MmaTonnageRankingFilterCardRequestObj : MmaTonnageRankingFilterRunRequestObj
    {
        public int? TonnageCardId { get; set; }
        public List<RankPosition> RankPositions { get; set; }
    }

    internal class MmaRankingCardRecalculationObj
    {
        public List<RankPosition> RankPositions { get; set; } = new List<RankPosition>();
        public MmaRankedTonnageObj RankedCard { get; set; }
        public MmaUnavailableTonnageObj UnavailableCard { get; set; }
        public List<string> PricedBunkerNames { get; set; } = new List<string>();

        /// <summary>
        /// Each of RankedCard and UnavailableCard is built only when the recalculation has it, and
        /// both use the same card object. When the source value is null, that property stays null.
        /// </summary>
        public static MmaRankingCardRecalculationObj From(RankingCardRecalculationResult recalculation, MmaTonnageCardObj card, List<string> pricedBunkerNames) =>
            new MmaRankingCardRecalculationObj
            {
                RankPositions = recalculation.RankPositions,
                RankedCard = recalculation.RankedCard == null ? null : MmaRankedTonnageObj.From(recalculation.RankedCard, card),
                UnavailableCard = recalculation.UnavailableCard == null ? null : MmaUnavailableTonnageObj.From(recalculation.UnavailableCard, card),
                PricedBunkerNames = pricedBunkerNames
            };
    }

    /// <summary>
    /// A mail account, with a flag for new mail.
    /// </summary>
    internal class MmaUnanalyzedAccountObj
    {
        public string Sid { get; set; }
        public string Email { get; set; }
        public bool HasNewMail { get; set; }
    }

    internal class MmaUnanalyzedMailObj
    {
        public string Sid { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string FromEmail { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public bool Read { get; set; }
        public bool HasAttachments { get; set; }

        /// <summary>
        /// A header's sender is split into a display name from GetDisplayName and a bare email
        /// address.
        /// </summary>
        public static MmaUnanalyzedMailObj Create(Types.Mail.MailMessageHeader header) => new MmaUnanalyzedMailObj
        {
            Sid = header.Sid,
            Subject = header.Subject,
            From = header.From.GetDisplayName(),
            FromEmail = header.From.Email,
            ReceivedDate = header.ReceivedDate,
            Read = header.Read,
            HasAttachments = header.HasAttachments
        };
    }

    /// <summary>
    /// TotalCount is set on its own and need not equal the number of Items in this page.
    /// </summary>
    internal class MmaUnanalyzedMailSearchResultObj
    {
        public int TotalCount { get; set; }
        public List<MmaUnanalyzedMailObj> Items { get; set; } = new List<MmaUnanalyzedMailObj>();
    }

    /// <summary>
    /// Asks for up to FetchCount mails of one account, before the given received date and mail Sid.
    /// </summary>
    internal class MmaUnanalyzedMailSearchRequestObj
    {
        public string AccountSid { get; set; }
        public int FetchCount { get; set; }
        public DateTime? BeforeReceivedDate { get; set; }
        /// <summary>The last mail listed (its Sid): those of its date listed after it come next.</summary>
        public string BeforeSid { get; set; }
    }

    /// <summary>
    /// Names one mail within one account.
    /// </summary>
    internal class MmaUnanalyzedMailRequestObj
    {
        public string AccountSid { get; set; }
        public string MailSid { get; set; }
    }

    internal class MmaUnanalyzedAccountRequestObj
    {
        public string AccountSid { get; set; }
    }

    /// <summary>
    /// The details of one mail, as a single string.
    /// </summary>
    internal class MmaUnanalyzedMailContentObj
    {
        public string Details { get; set; }
    }
}
