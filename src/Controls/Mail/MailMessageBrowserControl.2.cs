using Jaldevo.App;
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
            RunJsAsync(() =>
            {
                action();

                return Task.CompletedTask;
            });
        }

        internal async Task CreateTonnageCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                ShowCardWindow(messageVM, index: -1);
            });
        }

        internal async Task CreateCargoCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                ShowCardWindow(messageVM, index: -1);
            });
        }

        internal async Task CreateTcCardFromContent(MessageBaseVM messageVM, string content)
        {
            RunUserAction(() =>
            {
                ShowCardWindow(messageVM, index: -1);
            });
        }

        internal void ShowCardWindow(MessageBaseVM messageVM, int index)
        {
            var card = messageVM.CreateCard().CardItems.ElementAtOrDefault(index);

            if (card != null)
            {
                card.ShowDetailWindow(GetCardMailInfo(messageVM), Window.GetWindow(this));
            }
        }

        internal void GoToCardManager(MessageBaseVM messageVM, int? focusedCardIndex = null)
        {
            var cardItem = focusedCardIndex.HasValue
                ? messageVM.CreateCard().CardItems.ElementAtOrDefault(focusedCardIndex.Value)
                : null;

            MainWindow.GetCurrent().OpenCard(cardItem == null
                ? GetMailCardType()
                : cardItem.CardType,
                cardItem == null
                ? null
                : cardItem.CardFormId,
                GetMailInfo(),
                messageVM.Title);

            CardType GetMailCardType() => GetCardMailInfo(messageVM).CardType;

            CardMailInfo GetMailInfo() => GetCardMailInfo(messageVM);
        }

        private CardMailInfo GetCardMailInfo(MessageBaseVM messageVM)
        {
            if (!CanCreateCard(messageVM))
            {
                return null;
            }

            return messageVM.CreateCardMailInfo();
        }

        private void ThrowIfCannotCreateCard(MessageBaseVM messageVM)
        {
            if (!CanCreateCard(messageVM))
            {
                throw new InvalidOperationException("이 메시지로는 카드를 생성할 수 없습니다.");
            }
        }

        private async Task<ApiResult> GetMessageContext()
        {
            var messageVM = GetCurrentMessageVM();
            var card = messageVM.CreateCard(recentFirst: false);

            var json = JsonConvert.SerializeObject(new MessageContextResult
            {
                CanCreateCard = GetCardMailInfo(messageVM) != null,
                Mail = BuildFromResponse(messageVM),
                CardSummary = BuildCardResponse(card),
            });

            return ApiResult.Success(json);
        }

        private MessageFromResponseObj BuildFromResponse(MessageBaseVM messageVM)
        {
            var result = new MessageFromResponseObj();
            result.Subject = messageVM.SimpleGetSubject();
            result.Name = messageVM.MailHeader.From.Name;
            result.Address = messageVM.MailHeader.From.Address;

            return result;
        }

        private MessageCardResponseObj BuildCardResponse(MailCard card)
        {
            var result = new MessageCardResponseObj();
            result.CardSummary = card.Summary;
            result.CardDetails = ((IEnumerable<ICardItem>)card.CardItems).Select(x => BuildCardItemResponse(x)).ToList();

            return result;
        }

        private MessageCardItemResponseObj BuildCardItemResponse(ICardItem cardItem)
        {
            if (cardItem is TonnageItem tonnageItem)
            {
                var result = new MessageCardItemResponseObj();
                result.kind = "tonnage";
                result.own = tonnageItem.GetOwn();
                result.ownRatio = tonnageItem.GetOwnRatio();
                result.outSec = tonnageItem.GetOutSec();
                result.inSec = tonnageItem.GetInSec();
                result.loadingCondition = tonnageItem.GetLoadingCondition();
                result.procedureRate = tonnageItem.GetProcedureRate();

                return result;
            }
            else if (cardItem is CargoItem cargoItem)
            {
                var result = new MessageCardItemResponseObj();
                result.kind = "cargo";
                result.loadingPriod = cargoItem.GetLoadingPriod();
                result.noticePeriod = cargoItem.GetNoticePeriod();
                result.free = cargoItem.GetFree();
                result.oversize = cargoItem.GetOversize();
                result.laytime = cargoItem.GetLaytime();
                result.commission = cargoItem.GetCommission();
                result.procedureRate = cargoItem.GetProcedureRate();

                return result;
            }
            else if (cardItem is TcItem tcItem)
            {
                var result = new MessageCardItemResponseObj();
                result.kind = "tc";
                result.startPeriod = tcItem.GetStartPeriod();
                result.noticePeriod = tcItem.GetNoticePeriod();
                result.free = tcItem.GetFree();
                result.tcPeriod = tcItem.GetTcPeriod();
                result.brokerRate = tcItem.GetBrokerRate();
                result.commission = tcItem.GetCommission();
                result.userRate = tcItem.GetUserRate();
                result.etcRate = tcItem.GetEtcRate();
                result.procedureRate = tcItem.GetProcedureRate();

                return result;
            }

            return null;
        }

        private MessageContentResponseObj BuildContentResponse(string sectionId, MessageBaseVM messageVM)
        {
            var result = new MessageContentResponseObj();
            result.sectionId = sectionId;
            result.Content = messageVM.GetContent();

            return result;
        }

        private string RegisterSection(RefreshData data, MessageBaseVM messageVM)
        {
            var sectionId = GetSectionId(messageVM);
            data.AddSection(sectionId, messageVM);

            return sectionId;
        }

        private string GetSectionId(MessageBaseVM messageVM)
        {
            return "messageContent_" + messageVM.GetHappenNo();
        }


    }
}
