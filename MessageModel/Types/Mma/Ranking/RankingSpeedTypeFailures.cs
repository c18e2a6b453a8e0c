namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// Which speed profiles of a tonnage card could not be used to rank it: those without a
    /// ballast speed.
    /// </summary>
    public class RankingSpeedTypeFailures
    {
        public bool Full { get; set; }

        public bool Eco { get; set; }
    }
}
