using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;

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

        /// <summary>The cards' content, which the mail carries under its text.</summary>
        public string CardsHtml => string.Concat(Cards.Select(CardHtml));

        /// <summary>One card's content: its fields under their names (as the card export names them).</summary>
        public static string CardHtml(ICardItem card) => !CardCsvConverter.Headers.TryGetValue(card.Type, out var names) ? "" :
            "<table class=\"card\">" + string.Concat(names.Zip(CardCsvConverter.Cells(card), (name, cell) => "<tr><th>" + name + "</th><td>"
                + WebUtility.HtmlEncode(cell is DateTime day ? day.ToString("yyyy-MM-dd") : Convert.ToString(cell, CultureInfo.InvariantCulture)).Replace("\n", "<br>") + "</td></tr>")) + "</table>";

        private void MarkCardsSent()
        {
            if (CardManager == null)
                return;
            foreach (var group in Cards.Where(c => c.Id != 0).GroupBy(c => c.Type))
                CardManager.MarkSent(group.Key, group.Select(c => c.Id).ToList());
        }
    }
}
