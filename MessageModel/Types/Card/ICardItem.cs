namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A card (tonnage, cargo or TC) that can stand in a list of cards.
    /// </summary>
    public interface ICardItem
    {
    }
}
