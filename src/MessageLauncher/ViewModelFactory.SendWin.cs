using System;

namespace MessageLauncher
{
    public partial class ViewModelFactory
    {
        /// <summary>
        /// The card manager, once made, hands the cards the user sends as mail
        /// (CardManager.SendRequested) to a new compose window.
        /// </summary>
        private static Lazy<LanvaNo.ViewModel.Card.CardPageVM> ListenForCardMail(Lazy<LanvaNo.ViewModel.Card.CardPageVM> cardPage)
            => new Lazy<LanvaNo.ViewModel.Card.CardPageVM>(() =>
            {
                cardPage.Value.CardManagerVM.CardManager.SendRequested += LanvaNo.Windows.Mail.MailSendWindow.OpenForCards;
                return cardPage.Value;
            });
    }
}
