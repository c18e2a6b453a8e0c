/*
 * Runs mail-based searches for TC, cargo and tonnage cards, and a tonnage open-history lookup.
 * Each of the three mail-search endpoints reads its JSON request from apiParams.online. It asks
 * MmaManager for a stored filter that matches the uid, priority, handling year and week, and send
 * time. When no filter matches, it returns an empty successful result; otherwise a type-specific
 * helper runs the search and wraps the rows with total, status and page.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Linq;
using System.Threading.Tasks;

public partial class MmaCardController
{
	/// <summary>
	/// TC 검색
	/// </summary>
	/// <param name="tcFilter"></param>
	/// <param name="searchOption"></param>
	/// <returns></returns>
	private async Task<ApiResult> SearchTcCards(TcFilter tcFilter, MmaSearchRequestObj searchOption)
	{
		// Combines the stored TC filter with the caller's options into one advanced-search query.
		var filter = TcAdvancedSearchFilter(tcFilter, searchOption);

		var data = await MmaManager.TcAdvancedSearch(filter);

		var result = new MmaSearchResultObj<MmaTcCardObj>();

		// Each raw row is converted with MmaTcCardObj.From. Total, status and page are then copied
		// over unchanged so the client can page through the results.
		result.SetData(data.Result.Select(MmaTcCardObj.From).ToList());

		result.SetTotal(data.total);

		result.SetStatus(data.status);

		result.SetPage(data.page);

		return ApiResult.Success(result);
	}

	/// <summary>
	/// CARGO 검색
	/// </summary>
	/// <param name="apiParams"></param>
	/// <returns></returns>
	public async Task<ApiResult> CargoMailSearch(ApiParams apiParams)
	{
		var searchOption = System.Text.Json.JsonSerializer.Deserialize<MmaMatchedSearchRequestObj>(apiParams.online);

		// The request must include priority, because its Value is read without a check.
		var filter = await MmaManager.CargoMatchedMailSearchOptionObtain(searchOption.uid, searchOption.priority.Value, searchOption.cargoHandYear, searchOption.cargoHandWeek, searchOption.sendTime);

		// A null filter means no stored search matched these keys, so the caller gets success with
		// an empty result instead of an error.
		if (filter == null)
		{
			return ApiResult.Success(CreateEmptySearchResult<MmaCargoCardObj>());
		}

		return await SearchCargoCards(filter, ToSearchRequest(searchOption));
	}

	/// <summary>
	/// TC 검색
	/// </summary>
	/// <param name="apiParams"></param>
	/// <returns></returns>
	public async Task<ApiResult> TcMailSearch(ApiParams apiParams)
	{
		var searchOption = System.Text.Json.JsonSerializer.Deserialize<MmaMatchedSearchRequestObj>(apiParams.online);

		var filter = await MmaManager.TcMatchedMailSearchOptionObtain(searchOption.uid, searchOption.priority.Value, searchOption.cargoHandYear, searchOption.cargoHandWeek, searchOption.sendTime);

		if (filter == null)
		{
			return ApiResult.Success(CreateEmptySearchResult<MmaTcCardObj>());
		}

		return await SearchTcCards(filter, ToSearchRequest(searchOption));
	}

	/// <summary>
	/// TON 검색
	/// </summary>
	/// <param name="apiParams"></param>
	/// <returns></returns>
	public async Task<ApiResult> TonnageMailSearch(ApiParams apiParams)
	{
		var searchOption = System.Text.Json.JsonSerializer.Deserialize<MmaMatchedSearchRequestObj>(apiParams.online);

		var filter = await MmaManager.TonnageMatchedMailSearchOptionObtain(searchOption.uid, searchOption.priority.Value, searchOption.cargoHandYear, searchOption.cargoHandWeek, searchOption.sendTime);

		if (filter == null)
		{
			return ApiResult.Success(CreateEmptySearchResult<MmaTonnageCardObj>());
		}

		return await SearchTonnageCards(filter, ToSearchRequest(searchOption));
	}

	/// <summary>
	/// TONNAGE 메일 열린 히스토리 검색
	/// </summary>
	/// <param name="apiParams"></param>
	/// <returns></returns>
	public async Task<ApiResult> OpenHistoryTonnageMailSearch(ApiParams apiParams)
	{

		var requestObj = System.Text.Json.JsonSerializer.Deserialize<MmaOpenHistorySearchRequestObj>(apiParams.online);
		var mmaManagerVM = MmaManager;

		// The request must include uid. The manager returns the rows and a status for the range
		// that begins at startTime.
		var (data, status) = await mmaManagerVM.GetOpenHistoryResultPage(requestObj.uid.Value, requestObj.startTime, requestObj.searchRange);

		// Unlike the card searches, this result holds only the mapped rows and the status, with no
		// total or page.
		var result = new MmaHistorySearchResultObj<MmaOpenHistoryObj>();
		result.SetData(data.Select(MmaOpenHistoryObj.From).ToList());
		result.SetStatus(status);
		
		return ApiResult.Success(result);
	}
}
