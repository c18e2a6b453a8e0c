/*
 * Each handler maps the raw parameters, binds them to a typed request object, awaits a manager
 * call and returns a result: the two deletes return an empty created result, and the card fetch
 * wraps converted card data.
 */
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Web.Apps.Mma;

public partial class MmaCardController
{
	public async Task<ApiResult> DeleteTonnageCards(ApiParams parameters)
	{
		MmaCardsRequestObj data = RequestBinder.GetPageResult<MmaCardsRequestObj>(ApiParamsMapper.Map(parameters));
		await Manager.DeleteTonnageCardsAsync(ParseCardIds(data.card_ids));
		return ApiResultFactory.Create();
	}

	public async Task<ApiResult> DeleteTonnageFilter(ApiParams parameters)
	{
		MmaFilterRequestObj data = RequestBinder.GetPageResult<MmaFilterRequestObj>(ApiParamsMapper.Map(parameters));
		int? filterId = data.filter_id;
		// A missing filter_id becomes 0 through GetValueOrDefault, so the manager receives 0
		// instead of null.
		await Manager.DeleteTonnageFilterAsync(filterId.GetValueOrDefault());
		return ApiResultFactory.Create();
	}

	public async Task<ApiResult> GetCargoCard(ApiParams parameters)
	{
		MmaCardRequestObj card = RequestBinder.GetPageResult<MmaCardRequestObj>(ApiParamsMapper.Map(parameters));
		int? cardId = card.card_id;
		// As above, a null card_id is passed on as 0.
		CargoItem item = await Manager.GetCargoCardAsync(cardId.GetValueOrDefault());
		return ApiResultWrapper.Wrap(ToCardData(item));
	}

}
