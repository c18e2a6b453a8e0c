using System.Collections.Generic;

namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// A tonnage card left out of a ranking, with why.
    /// </summary>
    public class UnavailableCard
    {
        public int CardId { get; set; }

        public List<RankingBlockReason> BlockReasons { get; set; } = new List<RankingBlockReason>();

        public RankingSpeedTypeFailures SpeedTypeFailures { get; set; } = new RankingSpeedTypeFailures();
    }
}
