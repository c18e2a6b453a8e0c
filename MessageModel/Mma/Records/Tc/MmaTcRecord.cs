using LanvaNo.Card.Records.Tc;

namespace LanvaNo.Mma.Records.Tc
{
    /// <summary>
    /// A stored Tc card as mail analysis names it: the card list's record.
    /// </summary>
    public class MmaTcRecord : TcRecord
    {
    }
}
