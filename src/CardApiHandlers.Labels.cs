using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.Web.Apps.Card;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// The card page's labels (and the cards under them), stars, new tonnage card and tonnage and TC
/// searches: the members of CardApiHandlers.Records, .SearchHandlers, .CardLookups and .Edits that the
/// main line lacked, on the main line's names.
/// </summary>
public partial class CardApiHandlers
{
    private async Task<ApiResult> DeleteLabel(ApiParams ajaxParams)
    {
        var request = ParamFactory.Create<LabelRequestObj>(ajaxParams);
        // A request without a labelId is not rejected here; GetValueOrDefault passes 0 on to
        // DeleteLabel, which finds no such label.
        await CardManager.DeleteLabel(this.ParseCardType(request.Type), request.LabelId.GetValueOrDefault());
        return ApiResult.Ok();
    }

    /// <summary>Files the request's cards under its label, or under none when it names none.</summary>
    private async Task<ApiResult> LabelCards(ApiParams ajaxParams)
    {
        var request = ParamFactory.Create<LabelCardsRequestObj>(ajaxParams);
        await CardManager.SetLabel(this.ParseCardType(request.Type), request.CardIds ?? new List<int>(), request.LabelId);
        return ApiResult.Ok();
    }

    private async Task<ApiResult> LoadLabelList(ApiParams ajaxParams)
    {
        var request = ParamFactory.Create<LabelRequestObj>(ajaxParams);
        var labelList = await CardManager.GetLabelList(this.ParseCardType(request.Type));
        return ApiResult.Ok(ToLabelObjects(labelList));
    }

    /// <summary>A new label (no LabelId) or a renamed and moved one; answers the label's id.</summary>
    private async Task<ApiResult> EditLabels(ApiParams params1)
    {
        LabelRequestObj labelRequestObj = ParamFactory.Create<LabelRequestObj>(params1);
        // A missing LabelId is sent as 0; ParentId is passed on as null when absent.
        return ApiResult.Ok(await CardManager.EditLabelAsync(this.ParseCardType(labelRequestObj.Type), labelRequestObj.LabelId ?? 0, labelRequestObj.Name, labelRequestObj.ParentId));
    }

    /// <summary>Stars or unstars a card.</summary>
    private async Task<ApiResult> EditCardItemAsync(ApiParams params1)
    {
        CardItemRequestObj cardItemRequestObj = ParamFactory.Create<CardItemRequestObj>(params1);
        // A missing CardId is sent as 0.
        await CardManager.EditCardItemAsync(this.ParseCardType(cardItemRequestObj.Type), cardItemRequestObj.CardId ?? 0, cardItemRequestObj.Starred);
        return ApiResult.Ok();
    }

    /// <summary>A new tonnage card for the editor, with the particulars of the request's vessel of the user's list.</summary>
    private async Task<ApiResult> GetInitialCard(ApiParams ajaxParams)
    {
        var request = ParamFactory.Create<GetInitialCardRequestObj>(ajaxParams);
        // The tonnage card starts empty and is returned even when no vesselId is given or no
        // vessel is found, so the page always gets an object back.
        var item = new TonnageEditObj();

        int? vesselId = request.VesselId;
        if (vesselId != null)
        {
            var vessel = await CardManager.GetTonnageVessel(vesselId.Value);
            if (vessel != null)
            {
                item.VesselId = vessel.Id;
                // A missing vessel name becomes an empty string rather than null.
                item.VesselName = vessel.VesselName ?? string.Empty;
                item.Dwt = (int)Math.Round(vessel.Dwt);
                item.Built = vessel.Built > 0 ? vessel.Built : null;
                item.ImoNumber = vessel.Imo;
            }
        }
        return ApiResult.Ok(item);
    }

    private Task<ApiResult> SearchTonnageCards(ApiParams a)
    {
        return Task.Run(() => ToSearchResult(this.CardManager.SearchTonnageCardForApp(a), TonnageCardObj.From));
    }

    private Task<ApiResult> SearchTcCards(ApiParams a)
    {
        return Task.Run(() => ToSearchResult(this.CardManager.SearchTcCardForApp(a), TcCardObj.From));
    }

    /// <summary>A search's page as the page reads it: the cards in the page's form and the page's place among all.</summary>
    private static ApiResult ToSearchResult<TRecord, TCard>(SearchPage<TRecord> page, Func<TRecord, TCard> convert)
    {
        return ApiResult.Ok(new CardSearchResultObj<TCard>
        {
            Items = page.DataArray.Select(convert).ToList(),
            TotalCount = page.TotalCount,
            PageCount = page.TotalPage,
            PageNumber = page.PageNumber,
        });
    }

    private List<LabelNodeObj> ToLabelObjects(List<CardLabelNode> labels)
    {
        // The output keeps the order of the input; a null list throws.
        return labels.Select(MapLabelNode).ToList();
    }

    private LabelNodeObj MapLabelNode(CardLabelNode labelNodeInfo)
    {
        return new LabelNodeObj { Id = labelNodeInfo.Id, Name = labelNodeInfo.Name, Children = this.ToLabelObjects(labelNodeInfo.Children) };
    }
}
