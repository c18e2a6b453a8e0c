namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// A tonnage card's place in a ranking: its rank, its score relative to the best card, and the
    /// voyage's cost per day.
    /// </summary>
    public class RankPosition
    {
        public int CardId { get; set; }

        public int Rank { get; set; }

        public int RelativeScore { get; set; }

        public double CostPerDay { get; set; }
    }
}
