using System.Threading.Tasks;
using LanvaNo.Web.Apps.Mma;

/// <summary>
/// Members moved out of MmaCardController.Cards that nothing calls and no page action reaches (a
/// poll of the analysis since a time, a mail's subject by its id, a card found by its id as text
/// and a relation kind); out of the build.
/// </summary>
public partial class MmaCardController
{
    /// <summary>
    /// Despite the name, this answers whether message-account polling is active for the given
    /// timestamp.
    /// </summary>
    internal bool IsModifiedSince(System.DateTime? lastUpdated) => mmaMainCore.IsMsgAccountPollingActive(lastUpdated);
    private string GetDisplayName(string id) => mmaMainCore.CheckMessageSubject(id);

    private async Task<MmaMatchingCardObj?> FindMatchingCard(string id, int relationType)
    {
        // relationType arrives as an int and is cast unchecked, so values outside RelationType
        // pass through as-is. Returns null when the core is missing or finds no card.
        var cardObj = mmaMainCore == null ? null : await mmaMainCore.GetMatchingCard(id, (RelationType)relationType);
        if (cardObj == null)
            return null;
        return cardObj;
    }
}
