/*
 * Serves tonnage and ranking requests for a card. Each handler converts the incoming parameters
 * into a request object, takes the card id from it, awaits one call on the Manager view model and
 * wraps the result as an API result. Single results pass through MmaTonnageCardObj.From, and the
 * history calls project every returned item the same way into a list. The handlers share no state
 * beyond Manager and need no call order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;

public partial class MmaCardController
{
	private async Task<ApiResult> GetTonnageItem(ApiParams parameters)
	{
		MmaCardRequestObj request = parameters.Convert<MmaCardRequestObj>();
		MmaManagerVM manager = Manager;
		TonnageItem item = await manager.GetTonnageItem(request.CardId.Value);
		return MmaTonnageCardObj.From(item).ToApiResult();
	}

	private async Task<ApiResult> GetCardContent(ApiParams parameters)
	{
		MmaCardRequestObj request = parameters.Convert<MmaCardRequestObj>();
		MmaManagerVM manager = Manager;
		// The returned pair is split by position: Item1 becomes the content and Item2 the
		// signature.
		var linked = await manager.GetLinkedInObj(request.CardId.Value);
		return new MmaCardContentObj
		{
			content = linked.Item1,
			signature = linked.Item2
		}.ToApiResult();
	}

	private async Task<ApiResult> GetTonnageHistory(ApiParams parameters)
	{
		MmaCardRequestObj request = parameters.Convert<MmaCardRequestObj>();
		MmaManagerVM manager = Manager;
		// Begin and End are passed through unchanged to bound the history, and ToList builds the
		// projected list before it is wrapped.
		List<MmaTonnageCardObj> cards = (await manager.GetClientsTonnageHistory(request.CardId.Value, request.Begin, request.End)).Select(MmaTonnageCardObj.From).ToList();
		return cards.ToApiResult();
	}

	private async Task<ApiResult> GetLastJoinedTonnage(ApiParams parameters)
	{
		MmaCardRequestObj request = parameters.Convert<MmaCardRequestObj>();
		MmaManagerVM manager = Manager;
		MmaTonnageCardObj card = MmaTonnageCardObj.From(await manager.GetLastJoinedTonnage(request.CardId.Value));
		return card.ToApiResult();
	}

	private async Task<ApiResult> GetLastRankingPosition(ApiParams parameters)
	{
		// Uses the ranking request type because this lookup also needs the card type and the
		// sorting.
		MmaRankingCardRequestObj request = parameters.Convert<MmaRankingCardRequestObj>();
		MmaManagerVM manager = Manager;
		MmaTonnageCardObj card = MmaTonnageCardObj.From(await manager.GetLastCurrentRankingPosition(request.CardId.Value, request.CardType, request.Sorting));
		return card.ToApiResult();
	}

	private async Task<ApiResult> GetRankingPositionHistory(ApiParams parameters)
	{
		MmaCardRequestObj request = parameters.Convert<MmaCardRequestObj>();
		MmaManagerVM manager = Manager;
		List<MmaTonnageCardObj> cards = (await manager.GetCurrentRankingPositionHistory(request.CardId.Value, request.Begin, request.End)).Select(MmaTonnageCardObj.From).ToList();
		return cards.ToApiResult();
	}

}
