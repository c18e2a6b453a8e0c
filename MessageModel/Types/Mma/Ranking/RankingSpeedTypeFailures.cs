namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// Which speed profiles of a tonnage card could not be used to rank it.
    /// </summary>
    public class RankingSpeedTypeFailures
    {
    }
}
