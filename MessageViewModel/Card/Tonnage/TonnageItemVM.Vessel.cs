namespace LanvaNo.ViewModel.Card.Tonnage
{
    public static class VesselCardExtensions
    {
        /// <summary>Fills a new vessel with the tonnage card's vessel: name, IMO number, DWT and year built.</summary>
        public static void UpdateByCardItem(this Jaldevo.Types.Vessel vessel, TonnageItemVM card)
        {
            vessel.VesselName = card.Item.VesselName;
            vessel.Imo = card.Item.ImoNumber;
            vessel.Dwt = card.Item.Dwt;
            vessel.Built = card.Item.Built ?? 0;
        }
    }
}
