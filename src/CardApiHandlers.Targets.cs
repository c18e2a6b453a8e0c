/*
 * Handles the card page's requests for its three card types (Tonnage, Cargo, Tc): listing,
 * fetching, copying, building and saving cards. Each handler turns the page's parameters into a
 * request object with ParamFactory and hands it to CardManager. Saving and creating go through
 * per-type helpers that copy the request's card onto a fresh item and pass it on with an optional
 * index, mail info and the request's label id. SaveCargoCard, SaveTcCard and Update call ResetCard
 * once their work is done. Lookups and copies throw KeyNotFoundException when the manager finds no
 * card.
 */
using Jaldevo.App.Web;
using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Card;
using LanvaNo.Web.Apps.Card;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// The card page's handler: the page, the targets of Run that the other pieces do not hold,
/// written from the card manager calls of their siblings.
/// </summary>
public partial class CardApiHandlers
{
    /// <summary>
    /// The page view model is kept as ProjectPage and is also reached as ProjectModel.
    /// </summary>
    public CardApiHandlers(CardPageVM projectPage)
    {
        ProjectPage = projectPage;
    }

    private CardPageVM ProjectPage { get; }

    private CardPageVM ProjectModel => ProjectPage;

    /// <summary>The request's type's cards, as the page shows them.</summary>
    private Task<ApiResult> ListCard(ApiParams param)
    {
        CardIdsRequestObj request = ParamFactory.Create<CardIdsRequestObj>(param);
        // The records are read synchronously, so the converted list is wrapped in an already
        // completed task.
        List<CardRecord> records = this.CardManager.ListCardsForApp(this.ParseCardType(request.Type));

        return Task.FromResult(ApiResult.Ok(records.Select(ConvertCardRecord).ToList()));
    }

    private async Task<ApiResult> GetCard(ApiParams param)
    {
        CardItemRequestObj request = ParamFactory.Create<CardItemRequestObj>(param);

        // A request without a CardId asks for card 0; GetStoredCard throws KeyNotFoundException
        // unless the manager returns a card for that id.
        return ApiResult.Ok(this.ConvertCardItem(await this.GetStoredCard(this.ParseCardType(request.Type), request.CardId.GetValueOrDefault())));
    }

    private Task<ApiResult> GetStatus()
    {
        return Task.FromResult(ApiResult.Ok(this.BuildStatus()));
    }

    private async Task<ApiResult> SaveCargoCard(ApiParams param)
    {
        CargoSaveRequestObj request = ParamFactory.Create<CargoSaveRequestObj>(param);

        // An id above zero is passed on as the index of the stored card; for example, Id 12 passes
        // 12, while Id 0 or less passes null, which saves a new card.
        await this.SaveCargoRecord(request, request.Card.Id > 0 ? request.Card.Id : null);
        // ResetCard runs only after the save has finished, so the lists that are read afresh
        // include the saved card.
        this.ResetCard();

        return ApiResult.Ok();
    }

    private async Task<ApiResult> SaveTcCard(ApiParams param)
    {
        TcSaveRequestObj request = ParamFactory.Create<TcSaveRequestObj>(param);

        await this.SaveTcRecord(request, request.Card.Id > 0 ? request.Card.Id : null);
        this.ResetCard();

        return ApiResult.Ok();
    }

    private Task<CargoRecord> SaveCargoRecord(CargoSaveRequestObj obj, int? index, CardMailInfo cardMailInfo = null)
    {
        // The item starts new and is filled from the request's card, so any field that ApplyTo
        // does not set keeps the item's default value.
        CargoItem item = new CargoItem();
        obj.Card.ApplyTo(item);

        // Page saves pass no mail info; only CreateCard passes the mail that the card is made
        // from.
        return this.CardManager.SaveCargoForApp(item, index, cardMailInfo, obj.LabelId);
    }

    private Task<TcRecord> SaveTcRecord(TcSaveRequestObj obj, int? index, CardMailInfo cardMailInfo = null)
    {
        TcItem item = new TcItem();
        obj.Card.ApplyTo(item);

        return this.CardManager.SaveTcForApp(item, index, cardMailInfo, obj.LabelId);
    }

    /// <summary>
    /// The card of the page's request: without a mail it is built for display and stored nowhere;
    /// with one it is stored as a new card linked to the mail it is made from (the body of
    /// CreateCardState in CardApiHandlers.StateMachines), as the mail reading and the card editor ask.
    /// </summary>
    internal async Task<ICardItem> CreateCard(ApiParams param, CardType cardType, CardMailInfo mailInfo)
    {
        if (mailInfo == null)
        {
            return BuildCard(param, cardType);
        }
        // The mail branch always passes a null index, so each call stores a new card, even when
        // the request carries an id.
        if (cardType == CardType.Tonnage)
        {
            return await this.SaveTonnageRecord(ParamFactory.Create<TonnageSaveRequestObj>(param), null, mailInfo);
        }
        if (cardType == CardType.Cargo)
        {
            return await this.SaveCargoRecord(ParamFactory.Create<CargoSaveRequestObj>(param), null, mailInfo);
        }

        // Any type other than Tonnage or Cargo takes the TC path.
        return await this.SaveTcRecord(ParamFactory.Create<TcSaveRequestObj>(param), null, mailInfo);
    }

    /// <summary>
    /// Unlike the save helpers, the item is given the request's Id here, so a card built only for
    /// display keeps its id without being stored.
    /// </summary>
    private static ICardItem BuildCard(ApiParams param, CardType cardType)
    {
        if (cardType == CardType.Tonnage)
        {
            var card = ParamFactory.Create<TonnageSaveRequestObj>(param).Card;
            var item = new TonnageItem { Id = card.Id };
            card.ApplyTo(item);
            return item;
        }
        if (cardType == CardType.Cargo)
        {
            var card = ParamFactory.Create<CargoSaveRequestObj>(param).Card;
            var item = new CargoItem { Id = card.Id };
            card.ApplyTo(item);
            return item;
        }

        var tcCard = ParamFactory.Create<TcSaveRequestObj>(param).Card;
        var tcItem = new TcItem { Id = tcCard.Id };
        tcCard.ApplyTo(tcItem);
        return tcItem;
    }

    /// <summary>The request's card saved: the stored card of its id, else a new card; answers the stored card.</summary>
    internal async Task<CardRecord> SaveCard(ApiParams param, CardType cardType)
    {
        if (cardType == CardType.Tonnage)
        {
            var request = ParamFactory.Create<TonnageSaveRequestObj>(param);
            // The same id rule applies as in SaveCargoCard: an id of zero or less becomes null,
            // which saves a new card.
            return await this.SaveTonnageRecord(request, request.Card.Id > 0 ? request.Card.Id : null);
        }
        if (cardType == CardType.Cargo)
        {
            var request = ParamFactory.Create<CargoSaveRequestObj>(param);
            return await this.SaveCargoRecord(request, request.Card.Id > 0 ? request.Card.Id : null);
        }

        var tcRequest = ParamFactory.Create<TcSaveRequestObj>(param);
        return await this.SaveTcRecord(tcRequest, tcRequest.Card.Id > 0 ? tcRequest.Card.Id : null);
    }

    private async Task<ApiResult> GetTcCard(ApiParams param)
    {
        // No mail info is passed, so CreateCard only builds a TcItem from the request, and nothing
        // is stored.
        return ApiResult.Ok(this.ConvertCardItem(await this.CreateCard(param, CardType.Tc, null)));
    }

    private Task<ApiResult> CopyTonnageCard(ApiParams param) => this.CopyCard(param, CardType.Tonnage);

    private Task<ApiResult> CopyCargoCard(ApiParams param) => this.CopyCard(param, CardType.Cargo);

    private Task<ApiResult> CopyTcCard(ApiParams param) => this.CopyCard(param, CardType.Tc);

    /// <summary>Before a card's editor opens: the lists are read afresh, so page and editor start from the same cards.</summary>
    internal void BeginEdit() => this.ResetCard();

    private Task<ApiResult> Update()
    {
        // Nothing is saved here; the only effect is that the lists are read afresh.
        this.ResetCard();

        return Task.FromResult(ApiResult.Ok());
    }

    /// <summary>Hands the request's cards on to be sent as a mail.</summary>
    private async Task<ApiResult> SendCard(ApiParams param)
    {
        await this.CardManager.SendCardsForApp(param);

        return ApiResult.Ok();
    }

    private async Task<ICardItem> GetStoredCard(CardType cardType, int cardId)
    {
        // A null result becomes an exception that names the type and the id, for example "There is
        // no Cargo card 7."
        return await this.CardManager.GetCardForApp(cardType, cardId)
            ?? throw new KeyNotFoundException($"There is no {cardType} card {cardId}.");
    }

    private async Task<ApiResult> CopyCard(ApiParams param, CardType cardType)
    {
        GetCardByIdRequestObj request = ParamFactory.Create<GetCardByIdRequestObj>(param);
        // A copy follows the same rule: when the manager returns null for the id, a
        // KeyNotFoundException is thrown.
        ICardItem copy = await this.CardManager.CopyCardForApp(cardType, request.CardId)
            ?? throw new KeyNotFoundException($"There is no {cardType} card {request.CardId}.");

        return ApiResult.Ok(this.ConvertCardItem(copy));
    }

    private static object ConvertCardRecord(CardRecord record)
    {
        // Any record that is neither tonnage nor cargo is cast to TcRecord, and a record of any
        // other type throws InvalidCastException.
        switch (record)
        {
            case TonnageRecord tonnage:
                return TonnageCardObj.From(tonnage);
            case CargoRecord cargo:
                return CargoCardObj.From(cargo);
            default:
                return TcCardObj.From((TcRecord)record);
        }
    }
}
