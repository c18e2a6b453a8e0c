using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// Cards sent as mail: the cards that the card page handed over (CardManager.SendRequested)
    /// go with the mail, and are marked sent in their card manager once the mail went out.
    /// </summary>
    public partial class MailSendVM
    {
        public ObservableCollection<ICardItem> Cards { get; } = new ObservableCollection<ICardItem>();

        /// <summary>The card manager that handed the cards over; it marks them sent.</summary>
        public CardManager CardManager { get; set; }

        public ICardItem Card => Cards.FirstOrDefault();

        public void LoadAsCard(List<ICardItem> cardItems)
        {
            foreach (var item in cardItems ?? new List<ICardItem>())
                AddCard(item);
            IsModified = false;
        }

        public void AddCard(ICardItem cardItem)
        {
            Cards.Add(cardItem);
            OnContentChanged();
        }

        public void RemoveCard(List<ICardItem> cardItems)
        {
            foreach (var item in cardItems)
                Cards.Remove(item);
            OnContentChanged();
        }

        private void MarkCardsSent()
        {
            if (CardManager == null)
                return;
            foreach (var group in Cards.Where(c => c.Id != 0).GroupBy(c => c.Type))
                CardManager.MarkSent(group.Key, group.Select(c => c.Id).ToList());
        }
    }
}
