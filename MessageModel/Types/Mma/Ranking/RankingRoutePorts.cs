namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// The ports a ranking's voyages were routed through, as a ranking result reports them.
    /// </summary>
    public class RankingRoutePorts
    {
    }
}
