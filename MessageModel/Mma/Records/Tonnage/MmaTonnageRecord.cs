using LanvaNo.Card.Records.Tonnage;

namespace LanvaNo.Mma.Records.Tonnage
{
    /// <summary>
    /// A stored Tonnage card as mail analysis names it: the card list's record.
    /// </summary>
    public class MmaTonnageRecord : TonnageRecord
    {
    }
}
