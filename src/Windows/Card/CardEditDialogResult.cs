using LanvaNo.Types.Card;

namespace LanvaNo.Windows.Card
{
    /// <summary>
    /// Result returned by a card edit dialog.
    /// </summary>
    public class CardEditDialogResult
    {
        public ICardItem Item { get; set; }
        public bool CreateVessel { get; set; }

        /// <summary>The card as the card service answered it.</summary>
        public object ResponsedData { get; set; }
    }
}
