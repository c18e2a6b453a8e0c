using System.Collections.Generic;

namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// A tonnage ranking: the ranked cards in order, the cards that could not be ranked, and the
    /// route ports that were used.
    /// </summary>
    public class RankingResult
    {
        public RankingRoutePorts AppliedRoutePorts { get; set; }

        public List<RankPosition> Ranked { get; set; } = new List<RankPosition>();

        public List<UnavailableCard> Unavailable { get; set; } = new List<UnavailableCard>();
    }
}
