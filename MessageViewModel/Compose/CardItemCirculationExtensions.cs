namespace LanvaNo.Types.Card
{
    /// <summary>The names a circulation of cards reads from a card: its parent kind and its project.</summary>
    public static class CardItemCirculationExtensions
    {
        extension(ICardItem item)
        {
            /// <summary>The cards here stand under no container or shipment.</summary>
            public bool IsParent(CardType type) => item.Type == type;

            /// <summary>The cards here are linked to no project.</summary>
            public object Project => null;
        }
    }
}
