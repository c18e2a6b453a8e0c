/*
 * Handles edit requests for card labels, card items, TC items and tonnage items. Each handler
 * binds the request body to a request object, passes its fields to CardManager and answers with
 * ApiResults.Ok. The two save handlers load the stored item by id, overwrite it with the request's
 * values through CopyTo and then save it, so the load has to come before the copy.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Web.Apps.Card;
using System;
using System.Threading.Tasks;

public partial class CardApiHandlers
{
	private async Task<ApiResult> EditLabels(ApiParams params1)
	{
		LabelRequestObj labelRequestObj = RequestBinder.Bind<LabelRequestObj>(params1.Body);
		// A missing LabelId is sent to CardManager as 0, while ParentId goes through as given and
		// may be null.
		await CardManager.EditLabelAsync(ToCardType(labelRequestObj.Type), labelRequestObj.LabelId ?? 0, labelRequestObj.Name, labelRequestObj.ParentId);
		return ApiResults.Ok();
	}

	private async Task<ApiResult> SaveTcAsync(ApiParams params1)
	{
		TcSaveRequestObj tcSaveRequestObj = RequestBinder.Bind<TcSaveRequestObj>(params1.Body);
		// The stored item is fetched first so that CopyTo writes the request values onto it before
		// SaveTcItemAsync is called with it.
		TcItem tcItem = await CardManager.GetTcItemAsync(tcSaveRequestObj.ToTcItem().TcId ?? 0);
		tcSaveRequestObj.ToTcItem().CopyTo(tcItem);
		await CardManager.SaveTcItemAsync(tcItem);
		// The response carries the TcId from the request, or 0 when none was sent.
		return ApiResults.Ok(tcSaveRequestObj.ToTcItem().TcId ?? 0);
	}

	private async Task<ApiResult> SaveTonnageAsync(ApiParams params1)
	{
		TonnageSaveRequestObj tonnageSaveRequestObj = RequestBinder.Bind<TonnageSaveRequestObj>(params1.Body);
		// Tonnage follows the same load, copy and save order as the TC handler, and a null
		// TonnageId is looked up as 0.
		TonnageItem tonnageItem = await CardManager.GetTonnageItemAsync(tonnageSaveRequestObj.ToTonnageItem().TonnageId ?? 0);
		tonnageSaveRequestObj.ToTonnageItem().CopyTo(tonnageItem);
		await CardManager.SaveTonnageItemAsync(tonnageItem);
		return ApiResults.Ok(tonnageSaveRequestObj.ToTonnageItem().TonnageId ?? 0);
	}

	private async Task<ApiResult> EditCardItemAsync(ApiParams params1)
	{
		CardItemRequestObj cardItemRequestObj = RequestBinder.Bind<CardItemRequestObj>(params1.Body);
		// Starred is a plain bool, so if the binder leaves it unset the card is edited with false.
		await CardManager.EditCardItemAsync(ToCardType(cardItemRequestObj.Type), cardItemRequestObj.CardId ?? 0, cardItemRequestObj.Starred);
		return ApiResults.Ok();
	}
}
