namespace LanvaNo.Types.Card
{
    /// <summary>
    /// A card (tonnage, cargo or TC) that can stand in a list of cards.
    /// </summary>
    public interface ICardItem
    {
        CardType Type { get; }

        /// <summary>The stored card's id; 0 for a card not yet stored.</summary>
        int Id { get; }
    }
}
