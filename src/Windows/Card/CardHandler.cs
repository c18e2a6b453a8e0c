using Jaldevo.App.Web;
using LanvaNo.Card.Records;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using LanvaNo.Web.Apps.Card;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Card
{
    /// <summary>The card requests that the card editor's page sends, by the action's name.</summary>
    internal interface ICardApi
    {
        Task<CardServiceResult> GetCard(ApiParams param);
        Task<CardServiceResult> GetCardPagingList(ApiParams param);
        Task<CardServiceResult> GetPagingList(ApiParams param);
        Task<CardServiceResult> GetCardsByDateRange(ApiParams param);
        Task<CardServiceResult> GetCardAndDetailDataForEdit(ApiParams param);
        Task<CardServiceResult> GetCardDetailData(ApiParams param);
        Task<CardServiceResult> UpdateCard(ApiParams param);
        Task<CardServiceResult> UpdateCardAndSendMail(ApiParams param);
        Task<CardServiceResult> UpdateCardAndDetailData(ApiParams param);
        Task<CardServiceResult> CreateCard(ApiParams param);
        Task<CardServiceResult> CreateCardAndSendMail(ApiParams param);
    }

    /// <summary>An answer of the card service, with the stored card where a card was saved.</summary>
    internal class CardServiceResult : ApiResult
    {
        public CardServiceResult(object data, CardRecord item) : base(true, data)
        {
            Item = item;
        }

        public CardRecord Item { get; }
    }

    /// <summary>
    /// The card editor's card service: fetches the card of the request ({"type", "cardId"}), saves
    /// it ({"type", "card": {...}}) and sends it as mail when asked, in the user's card store.
    /// </summary>
    internal class CardHandler : ICardApi
    {
        private static CardPageVM Page => MessagesExtension.GetService<CardPageVM>();

        private readonly CardApiHandlers handlers = new CardApiHandlers(Page);

        /// <summary>The card as the page shows it.</summary>
        public object GetItemByApi(ICardItem item) => item is CardRecord ? item : handlers.ConvertCardItem(item);

        public Task<ICardItem> GetItem(CardType cardType, int cardId) => Page.CardManagerVM.CardManager.GetItem(cardType, cardId);

        /// <summary>Answers the page's card request by its action; another action is refused.</summary>
        public Task<CardServiceResult> GetItemByApi(ApiParams param)
        {
            switch (param.Action)
            {
                case nameof(ICardApi.GetCard): return GetCard(param);
                case nameof(ICardApi.GetCardPagingList): return GetCardPagingList(param);
                case nameof(ICardApi.GetPagingList): return GetPagingList(param);
                case nameof(ICardApi.GetCardsByDateRange): return GetCardsByDateRange(param);
                case nameof(ICardApi.GetCardAndDetailDataForEdit): return GetCardAndDetailDataForEdit(param);
                case nameof(ICardApi.GetCardDetailData): return GetCardDetailData(param);
                case nameof(ICardApi.UpdateCard): return UpdateCard(param);
                case nameof(ICardApi.UpdateCardAndSendMail): return UpdateCardAndSendMail(param);
                case nameof(ICardApi.UpdateCardAndDetailData): return UpdateCardAndDetailData(param);
                case nameof(ICardApi.CreateCard): return CreateCard(param);
                case nameof(ICardApi.CreateCardAndSendMail): return CreateCardAndSendMail(param);
            }
            throw new NotSupportedException($"The card editor does not handle '{param.Action}'.");
        }

        /// <summary>A card made from a mail: stored as a new card linked to the mail.</summary>
        public async Task<ICardItem> UpdateByApi(ApiParams param, ICardItem item, CardMailInfo mailInfo)
        {
            var card = await handlers.CreateCard(param, item.Type, mailInfo);
            handlers.ResetCard();
            return card;
        }

        /// <summary>The card for the view page to print.</summary>
        public ApiResult OnPrintCard(ICardItem item) => ApiResult.Ok(GetItemByApi(item));

        public Task<CardServiceResult> GetCard(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> GetCardPagingList(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> GetPagingList(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> GetCardsByDateRange(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> GetCardAndDetailDataForEdit(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> GetCardDetailData(ApiParams param) => Fetch(param);
        public Task<CardServiceResult> UpdateCard(ApiParams param) => Save(param, false);
        public Task<CardServiceResult> UpdateCardAndSendMail(ApiParams param) => Save(param, true);
        public Task<CardServiceResult> UpdateCardAndDetailData(ApiParams param) => Save(param, false);
        public Task<CardServiceResult> CreateCard(ApiParams param) => Save(param, false);
        public Task<CardServiceResult> CreateCardAndSendMail(ApiParams param) => Save(param, true);

        private async Task<CardServiceResult> Fetch(ApiParams param)
        {
            var request = ParamFactory.Create<CardItemRequestObj>(param);
            var item = await GetItem(handlers.ParseCardType(request.Type), request.CardId.GetValueOrDefault());
            return new CardServiceResult(item == null ? null : GetItemByApi(item), null);
        }

        /// <summary>Stores the card; with send, the stored card goes on to the mail compose.</summary>
        private async Task<CardServiceResult> Save(ApiParams param, bool send)
        {
            var cardType = handlers.ParseCardType(ParamFactory.Create<CardItemRequestObj>(param).Type);
            var record = await handlers.SaveCard(param, cardType);
            handlers.ResetCard();
            if (send)
                await Page.CardManagerVM.CardManager.Send(cardType, new List<int> { record.Id });
            return new CardServiceResult(record, record);
        }
    }
}
