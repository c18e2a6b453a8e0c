namespace LanvaNo.Types.Card
{
    /// <summary>The kinds of card: a vessel open (tonnage), a cargo to carry, a time charter.</summary>
    public enum CardType
    {
        Tonnage,
        Cargo,
        Tc,
        /// <summary>An AIS vessel's card of the mail analysis.</summary>
        Vessel,
        /// <summary>The parents of cards kept under containers and shipments (a circulation copies no project from them).</summary>
        Containers,
        Shipments,
    }
}
