/*
 * Opens card windows and the card manager for a mail message, passing along that message's card
 * mail info. The three create methods each build a new tonnage, cargo or TC item whose Details
 * hold the given content, then open it in an edit dialog owned by this control's window. They run
 * that step through RunUserAction. When CanCreateCard rejects the message, GetCardMailInfo
 * supplies null instead of mail info, and the windows still open.
 */
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Controls.Card;
using LanvaNo.Controls.Project;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.Windows;
using LanvaNo.Windows.Card;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        private void RunUserAction(Action action)
        {
            // The lambda returns a task, so this call binds to the overload that takes a
            // task-returning delegate instead of recursing into itself.
            RunUserAction(() =>
            {
                action();

                return Task.CompletedTask;
            });
        }

        internal async Task CreateTonnageCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                CardEditWindow.OpenWithItemAsDialog(new TonnageItem { Details = content }, GetCardMailInfo(messageVM), true, Window.GetWindow(this));
            });
        }

        internal async Task CreateCargoCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                CardEditWindow.OpenWithItemAsDialog(new CargoItem { Details = content }, GetCardMailInfo(messageVM), true, Window.GetWindow(this));
            });
        }

        internal async Task CreateTcCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                CardEditWindow.OpenWithItemAsDialog(new TcItem { Details = content }, GetCardMailInfo(messageVM), true, Window.GetWindow(this));
            });
        }

        internal void ShowCardWindow(MessageBaseVM messageVM, int index)
        {
            // ElementAtOrDefault yields null for an index out of range, such as 3 on a message
            // with two cards, so no window opens then.
            var card = messageVM.CardItems.ElementAtOrDefault(index);

            if (card != null)
            {
                CardViewWindow.OpenWithItem(card, GetCardMailInfo(messageVM), Window.GetWindow(this));
            }
        }

        internal void GoToCardManager(MessageBaseVM messageVM, int? focusedCardIndex = null)
        {
            // With no index or an out-of-range one, cardItem is null. The manager then gets the
            // first card's type, or Tonnage when the message has no cards, and a null card id.
            var cardItem = focusedCardIndex.HasValue
                ? messageVM.CardItems.ElementAtOrDefault(focusedCardIndex.Value)
                : null;

            ((MainWindow)Application.Current.MainWindow).SelectCardWithMailInfo(cardItem == null
                ? GetMailCardType()
                : cardItem.Type,
                cardItem == null
                ? null
                : cardItem.Id,
                GetMailInfo(),
                messageVM.Subject);

            CardType GetMailCardType() => messageVM.CardItems.FirstOrDefault()?.Type ?? CardType.Tonnage;

            CardMailInfo GetMailInfo() => GetCardMailInfo(messageVM);
        }

        /// <summary>
        /// Callers in this file pass the null result straight on to the windows and the card
        /// manager.
        /// </summary>
        private CardMailInfo GetCardMailInfo(MessageBaseVM messageVM)
        {
            if (!CanCreateCard(messageVM))
            {
                return null;
            }

            return messageVM.CreateCardMailInfo();
        }

        /// <summary>
        /// Unlike GetCardMailInfo, this turns a rejected message into an InvalidOperationException
        /// instead of a null result.
        /// </summary>
        private void ThrowIfCannotCreateCard(MessageBaseVM messageVM)
        {
            if (!CanCreateCard(messageVM))
            {
                throw new InvalidOperationException("이 메시지로는 카드를 생성할 수 없습니다.");
            }
        }
    }
}
