using LanvaNo.Card.Records.Cargo;

namespace LanvaNo.Mma.Records.Cargo
{
    /// <summary>
    /// A stored Cargo card as mail analysis names it: the card list's record.
    /// </summary>
    public class MmaCargoRecord : CargoRecord
    {
    }
}
