/*
 * Defines string constants for message names, data keys and one filter type, the HTTP 502 code,
 * and two AIS vessel search methods. Both methods pass their parameters to RunAisSearch and differ
 * only in the boolean they pass.
 */
using System.Threading.Tasks;
using Jaldevo.App.Web;

public partial class MmaCardController
{
    /// <summary>
    /// These are internal rather than private, so any code in the assembly can use the same
    /// strings.
    /// </summary>
    internal const string StatusMessage = "status";
    internal const string AnalysisMessage = "analysis";
    internal const string AreaSelectedMessage = "areaSelected";
    internal const string FilterSelectedMessage = "filterSelected";
    internal const string ShowImportMmaMessage = "showImportMma";
    internal const string RefreshTreeMessage = "refreshTree";
    internal const string RefreshCardsMessage = "refreshCards";
    internal const string RefreshInitialDataMessage = "refreshInitialData";
    internal const string RefreshAreasMessage = "refreshAreas";
    internal const string MatchingCardMessage = "matchingCard";
    internal const string BunkerPricesChangedMessage = "bunkerPricesChanged";
    internal const string TonnageKey = "Tonnage";
    internal const string CargoKey = "Cargo";
    internal const string TcKey = "Tc";
    internal const string TonnageRankingFilterType = "TonnageRanking";
    private const string InvalidCardTypeMessage = "Invalid card type";
    private readonly DwtOptionApi cargoService;

    /// <summary>
    /// 502 is the HTTP Bad Gateway status code.
    /// </summary>
    private const int BadGatewayStatusCode = 502;

    /// <summary>
    /// Passes false to RunAisSearch and returns its awaited result unchanged.
    /// </summary>
    private async Task<ApiResult> SearchAisVessels(ApiParams a)
    {
        return await RunAisSearch(a, false);
    }
    /// <summary>
    /// Works like SearchAisVessels, but passes true as the second argument.
    /// </summary>
    private async Task<ApiResult> SearchAisFullMapVessels(ApiParams a)
    {
        return await RunAisSearch(a, true);
    }
}
