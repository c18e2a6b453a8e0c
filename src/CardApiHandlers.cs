/*
 * Handles card API requests for the app. Run picks a handler by the request's action inside
 * ProjectModel.InvokeVM.Invoke, and an action with no case throws NotSupportedException. Most
 * handlers pass the raw ApiParams to the card manager taken from ProjectPage, then wrap its result
 * in ApiResult.Ok. A tonnage save builds a fresh item from the request, awaits the manager's save,
 * and only then calls ResetCard so the card list is updated after the record is stored.
 */
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Web.Apps.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using System;
using System.Threading.Tasks;

public partial class CardApiHandlers
{
    #region const

    internal const String CardsSegment = "cards";
    internal const string SentSegment = "sent";

    #endregion

    #region row operation

    /// <summary>
    /// The manager receives the whole request and decides which cards to delete; its return value
    /// becomes the payload of the Ok result.
    /// </summary>
    private async Task<ApiResult> DeleteCards(ApiParams param)
    {
        return ApiResult.Ok(await this.CardManager.DeleteCardsForApp(param));
    }

    private async Task<ApiResult> CopyCards(ApiParams param)
    {
        return ApiResult.Ok(await this.CardManager.CopyCardsForApp(param));
    }

    /// <summary>
    /// The search runs on a thread-pool task through Task.Run, and CargoCardObj.From is handed to
    /// ToSearchResult as the converter for the search results.
    /// </summary>
    private Task<ApiResult> SearchCargoCards(ApiParams param)
    {
        return Task.Run(() => ToSearchResult(this.CardManager.SearchCargoCardForApp(param), CargoCardObj.From));
    }

    /// <summary>
    /// Reads ProjectPage.CardManagerVM on every access and holds no copy, so handlers always use
    /// whatever manager the page currently has.
    /// </summary>
    private CardManagerVM CardManager => ProjectPage.CardManagerVM;

    #endregion

    #region save

    public Task<ApiResult> Run(ApiParams param)
    {
        // The whole switch runs inside the Invoke delegate, so the choice of handler and every
        // call it makes happen through InvokeVM.
        return this.ProjectModel.InvokeVM.Invoke(() =>
        {
            switch (param.Action)
            {
                case ApplicationAction.Get:
                    // Synchronous handlers are wrapped with Task.FromResult so that every branch
                    // returns a Task<ApiResult>.
                    return Task.FromResult(this.GetCardList());
                case ApplicationAction.Refresh:
                    return Task.FromResult(this.RemoveCard());
                case CardAction.LIST:
                    return this.ListCard(param);
                case ApplicationAction.Delete:
                    return this.DeleteCards(param);
                case CardAction.COPY:
                    return this.CopyCards(param);
                case CardAction.GET:
                    return this.GetCard(param);
                case AppOperation.GET_CARD_STATUS:
                    return this.GetStatus();
                case CardAction.SAVE_TONNAGE:
                    return this.SaveTonnageCard(param);
                case CardAction.SAVE_CARGO:
                    return this.SaveCargoCard(param);
                case CardAction.SAVE_TC:
                    return this.SaveTcCard(param);
                case CardAction.GET_TONNAGE:
                    return this.GetTonnageCard(param);
                case CardAction.COPY_TONNAGE:
                    return this.CopyTonnageCard(param);
                case CardAction.GET_CARGO:
                    return this.GetCargoCard(param);
                case CardAction.COPY_CARGO:
                    return this.CopyCargoCard(param);
                case CardAction.GET_TC:
                    return this.GetTcCard(param);
                case CardAction.COPY_TC:
                    return this.CopyTcCard(param);
                case CardAction.SEARCH_CARGO_CARD:
                    return this.SearchCargoCards(param);
                case CardAction.SEARCH_TONNAGE_CARD:
                    return this.SearchTonnageCards(param);
                case CardAction.SEARCH_TC_CARD:
                    return this.SearchTcCards(param);
                case CardAction.LOAD_LABEL_LIST:
                    return this.LoadLabelList(param);
                case CardAction.EDIT_LABELS:
                    return this.EditLabels(param);
                case CardAction.DELETE_LABEL:
                    return this.DeleteLabel(param);
                case CardAction.LABEL_CARDS:
                    return this.LabelCards(param);
                case CardAction.EDIT_CARD_ITEM:
                    return this.EditCardItemAsync(param);
                case CardAction.GET_INITIAL_CARD:
                    return this.GetInitialCard(param);
                case ApplicationAction.Update:
                    return this.Update();
                case CardAction.Send:
                    return this.SendCard(param);
            }

            // Thrown from inside the invoked delegate for any action that none of the cases
            // matches.
            throw new NotSupportedException();
        });
    }

    private ApiResult GetCardList()
    {
        // ConvertCardRecord is passed in as the converter the page applies when it builds the card
        // list.
        return ApiResult.Ok(ProjectPage.GetCardsForApp(ConvertCardRecord));
    }

    internal CardStatusMessageObj BuildStatus()
    {
        LoadingStatus loadingStatus = this.CardManager.Records.LoadingStatus;

        // Code is the enum member's name from ToString, and Message is the text GetDescription
        // gives for the same status.
        return new CardStatusMessageObj 
        {
            Code = loadingStatus.ToString(),
            Message = loadingStatus.GetDescription()
        };
    }

    private ApiResult RemoveCard()
    {
        // Deletes nothing: it only asks the manager to refresh its cards, then returns an empty Ok
        // result.
        this.CardManager.RefreshCardsForApp();

        return ApiResult.Ok();
    }

    internal void ResetCard()
    {
        this.CardManager.UpdateCardsForApp();
    }

    internal CardType ParseCardType(String cardType)
    {
        // Enum.Parse is case-sensitive here, so "Cargo" gives CardType.Cargo. An undefined name
        // throws ArgumentException, and null throws ArgumentNullException.
        return (CardType)Enum.Parse(typeof(CardType), cardType);
    }

    internal Object ConvertCardItem(ICardItem item)
    {
        // Returns the same instance unchanged and so works only as a type check. Null or any type
        // other than the three listed falls through to the ArgumentException.
        switch (item)
        {
            case TonnageItem tonnage:
            {
                return tonnage;
            }
            case CargoItem cargo:
            {
                return cargo;
            }
            case TcItem tc:
            {
                return tc;
            }
        }

        throw new ArgumentException("万无一失不该是这个消息");
    }

    private async Task<ApiResult> GetTonnageCard(ApiParams param)
    {
        ICardItem card = await this.CreateCard(param,CardType.Tonnage,null);

        return ApiResult.Ok(this.ConvertCardItem(card));
    }

    /// <summary>
    /// 保存Tonnage记录
    /// </summary>
    private Task<TonnageRecord> SaveTonnageRecord(TonnageSaveRequestObj obj, int? index,CardMailInfo cardMailInfo = null)
    {
        // The request's card data is copied onto a new TonnageItem. The index, the optional mail
        // info and the request's label id go to the manager with it.
        TonnageItem item = new TonnageItem();
        obj.Card.ApplyTo(item);

        return this.CardManager.SaveTonnageForApp(item, index,cardMailInfo, obj.LabelId);
    }

    private async Task<ApiResult> SaveTonnageCard(ApiParams param)
    {
        TonnageSaveRequestObj tonnageSaveRequestObj = ParamFactory.Create<TonnageSaveRequestObj>(param);

        int? index = null;

        // Only a positive Id is used as the index. For example, Id 7 gives index 7, while Id 0 or
        // a negative Id leaves index null.
        if (tonnageSaveRequestObj.Card.Id > 0)
        {
            index = tonnageSaveRequestObj.Card.Id;
        }

        // The save is awaited before ResetCard runs, so the list update happens after the save has
        // finished. The returned TonnageRecord is not used.
        await this.SaveTonnageRecord(tonnageSaveRequestObj, index);

        this.ResetCard();

        return ApiResult.Ok();
    }

    private async Task<ApiResult> GetCargoCard(ApiParams param)
    {
        // Same path as GetTonnageCard, but it asks CreateCard for a Cargo card.
        return ApiResult.Ok(this.ConvertCardItem(await this.CreateCard(param,CardType.Cargo,null)));
    }

    #endregion
}
