using System.Collections.Generic;

namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// A ranking after one card was calculated again: all positions, and the card either ranked
    /// or unavailable (the other one is null).
    /// </summary>
    public class RankingCardRecalculationResult
    {
        public List<RankPosition> RankPositions { get; set; } = new List<RankPosition>();

        public RankPosition RankedCard { get; set; }

        public UnavailableCard UnavailableCard { get; set; }
    }
}
