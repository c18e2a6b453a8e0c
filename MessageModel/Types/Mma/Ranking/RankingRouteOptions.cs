namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// The user's choices for how ranking voyages are routed; the page sends them with a ranking
    /// request and saves them as they are.
    /// </summary>
    public class RankingRouteOptions
    {
    }
}
