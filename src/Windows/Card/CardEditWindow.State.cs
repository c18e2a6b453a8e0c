using LanvaNo.Types.Card;
using System;

namespace LanvaNo.Windows.Card
{
    /// <summary>The card editor's card: the one handed in or stored, and how the window was opened.</summary>
    public partial class CardEditWindow
    {
        private readonly int? labelId;
        private readonly int? vesselId;
        private bool allowCreateVessel;

        /// <summary>Opened for a card handed in, whose edited card is given back (a dialog).</summary>
        private bool inMemoryEdit;

        /// <summary>The mail that a card made in the dialog is linked to.</summary>
        private CardMailInfo saveMailInfo;

        /// <summary>The card that the page's fetches are answered with: the one handed in, then the one stored.</summary>
        private ICardItem initialItem;

        /// <summary>True once the window is closing or closed.</summary>
        private bool IsClosed { get; set; }

        /// <summary>The card as the card service answers it for the page.</summary>
        private object ResponsedCardData => initialItem == null ? null : cardHandler.GetItemByApi(initialItem);

        private ICardItem GetCardItem() => initialItem;

        /// <summary>The card stored by the editor becomes the window's card.</summary>
        private void ApplyCardItem(ICardItem item)
        {
            initialItem = item;
            cardId = item?.Id ?? cardId;
        }

        /// <summary>The page lets the window close: it is going away.</summary>
        private void CloseInternal(bool allowClose)
        {
            IsClosed = allowClose;
        }

        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }
    }
}
