/*
 * Exposes card operations as API handlers: each deserializes the JSON request into a request
 * object, calls a CardManager method with the shared CardManagerVM, and wraps the outcome in an
 * ApiResult. Where a request carries a cardType, toCardType converts it before the manager call.
 * Deletes return a plain success result, while lookups return the fetched data.
 */
using Jaldevo.App.Web;
using Jaldevo.Net;
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaNo.ViewModel.Card;
using LanvaNo.Manager;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tonnage;
using Jaldevo.Types;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Web.Apps.Card;

public partial class CardApiHandlers
{
    public async Task<ApiResult> DeleteCards(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<CardIdsRequestObj>();
        // Nothing is read back from the delete, so success is returned whenever the awaited call
        // completes without throwing.
        await CardManager.DeleteCards(CardManagerVM, this.toCardType(request.cardType), request.cardIds);
        return WebApiResultError.Success.toWebApiResult();
    }

    public async Task<ApiResult> DeleteLabel(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<LabelRequestObj>();
        var cardType = this.toCardType(request.cardType);
        int? labelId = request.labelId;
        // GetValueOrDefault turns a missing labelId into 0, so DeleteLabel always receives an int.
        await CardManager.DeleteLabel(CardManagerVM, cardType, labelId.GetValueOrDefault());
        return WebApiResultError.Success.toWebApiResult();
    }

    public async Task<ApiResult> GetInitialCard(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<GetInitialCardRequestObj>();
        // Starts from a default edit object, which is returned as a success when cardId is null or
        // no vessel is found.
        var item = new TonnageEditObj();

        int? cardId = request.cardId;
        if (cardId != null)
        {
            var vessel = await CardManager.GetTonnageVessel(CardManagerVM, cardId.Value);
            if (vessel != null)
            {
                var selectedVessel = vessel.ToSelectedVesselObj();
                item.SelectedVesselId = selectedVessel.SelectedVesselId;
                // Only the name is defaulted: a null name becomes an empty string, while id, IMO
                // and flag are copied as they are.
                item.SelectedVesselName = selectedVessel.SelectedVesselName ?? string.Empty;
                item.SelectedVesselImo = selectedVessel.SelectedVesselImo;
                item.SelectedVesselFlag = selectedVessel.SelectedVesselFlag;
            }
        }
        return item.toSuccessWebApiResult();
    }

    public async Task<ApiResult> GetCargoCardById(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<GetCardByIdRequestObj>();
        // The cargo, tonnage and TC lookups share one request type and pass valueData through
        // unchanged.
        var item = await CardManager.GetCargoCardById(CardManagerVM, request.valueData);
        return item.toSuccessWebApiResult();
    }

    public async Task<ApiResult> GetTonnageCardById(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<GetCardByIdRequestObj>();
        var item = await CardManager.GetTonnageById(CardManagerVM, request.valueData);
        return item.toSuccessWebApiResult();
    }

    public async Task<ApiResult> GetTcCardById(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<GetCardByIdRequestObj>();
        var item = await CardManager.GetTCById(CardManagerVM, request.valueData);
        return item.toSuccessWebApiResult();
    }

    public async Task<ApiResult> LoadLabelList(ApiParams ajaxParams)
    {
        var request = ajaxParams.JsonToType<LabelRequestObj>();
        var labelList = await CardManager.GetLabelList(CardManagerVM, this.toCardType(request.cardType));
        // The list is wrapped by an extension that also receives this handler instance.
        return labelList.toLabelListResultSuccessWebApiResult(this);
    }
}
