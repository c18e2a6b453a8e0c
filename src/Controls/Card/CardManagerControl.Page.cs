using LanvaNo.ViewModel.Card;
using System;

namespace LanvaNo.Controls.Card
{
    /// <summary>What the card manager control works on: the card page's handler and view models.</summary>
    public partial class CardManagerControl
    {
        private readonly CardApiHandlers cardHandler = new CardApiHandlers(MessagesExtension.GetService<CardPageVM>());

        /// <summary>The page's view: the name of the control.</summary>
        private string PageKey => nameof(CardManagerControl);

        private CardManagerVM GetCardManager() => MessagesExtension.GetService<CardPageVM>().CardManagerVM;

        private void RunOnMainWindow(Action action) => Dispatcher.Invoke(action);
    }
}
