namespace LanvaNo.Types.Mma.Ranking
{
    /// <summary>
    /// The user's choices for how ranking voyages are routed; the page sends them with a ranking
    /// request and saves them as they are: each of the page's fields is kept under its name.
    /// </summary>
    public class RankingRouteOptions
    {
        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, Newtonsoft.Json.Linq.JToken> Options { get; set; } = new System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken>();
    }
}
