using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;

// A tonnage or cargo card read, starred, given a memo or deleted; a tonnage card's item and
// content; ranking filters deleted; the mails that wait for the analysis: the handlers moved here
// from MmaCardController.TonnageSearch, .Deletes, .AisFilters, .TcUpdates and .CardUpdates (which stay out of the build, written against
// other models).
public partial class MmaCardController
{
    private async Task<ApiResult> GetTonnageCardDetails(ApiParams p)
    {
        return await mmaMainCore.GetTonnageCardDetails(p);
    }

    private async Task<ApiResult> SetTonnageCardRead(ApiParams p)
    {
        return await mmaMainCore.SetTonnageCardRead(p);
    }

    private async Task<ApiResult> SetTonnageCardStarred(ApiParams p)
    {
        return await mmaMainCore.SetTonnageCardStarred(p);
    }

    private async Task<ApiResult> SetTonnageCardMemo(ApiParams p)
    {
        return await mmaMainCore.SetTonnageCardMemo(p);
    }

    private async Task<ApiResult> GetTonnageCardItem(ApiParams p)
    {
        return await mmaMainCore.GetTonnageCardItem(p);
    }

    private async Task<ApiResult> GetTonnageCardContent(ApiParams p)
    {
        return await mmaMainCore.GetTonnageCardContent(p);
    }

    private async Task<ApiResult> DeleteTonnageCardsFromFilter(ApiParams p)
    {
        return await mmaMainCore.DeleteTonnageCardsFromFilter(p);
    }

	public async Task<ApiResult> DeleteTonnageFilterCards(ApiParams parameters)
	{
		MmaCardsRequestObj data = parameters.ParseFirstParameter<MmaCardsRequestObj>();
		await MmaManager.DeleteTonnageCardsAsync(ParseCardIds(data.Cards));
		return NewApiResult();
	}

	public async Task<ApiResult> DeleteTonnageRankingFilterCards(ApiParams parameters)
	{
		MmaCardsRequestObj data = parameters.ParseFirstParameter<MmaCardsRequestObj>();
		await MmaManager.DeleteTonnageCardsAsync(ParseCardIds(data.Cards));
		return NewApiResult();
	}

	public async Task<ApiResult> DeleteTonnageRankingFilter(ApiParams parameters)
	{
		MmaFilterRequestObj data = parameters.ParseFirstParameter<MmaFilterRequestObj>();
		int? filterId = data.FilterId;
		await MmaManager.DeleteTonnageRankingFilterAsync(filterId.GetValueOrDefault());
		return NewApiResult();
	}

	public async Task<ApiResult> GetCargoCardContent(ApiParams parameters)
	{
		MmaCardRequestObj card = parameters.ParseFirstParameter<MmaCardRequestObj>();
		int? cardId = card.CardId;
		// An absent CardId is passed as 0; the handler does no existence check and relies on the
		// manager's handling of that id.
		(string details, string memo) content = await MmaManager.GetCargoCardContentAsync(cardId.GetValueOrDefault());
		return Result(new MmaCardContentObj
		{
			Details = content.details,
			Memo = content.memo
		});
	}

	/// <summary>The ids of the cards that the page names.</summary>
	private static List<int> ParseCardIds(List<MmaCardRefObj> cards) => (cards ?? new List<MmaCardRefObj>()).Select(card => card.Id).ToList();

	public async Task<ApiResult> CargoCardStarredUpdate(ApiParams apiParams) {
		var param					= apiParams.ParseFirstParameter<MmaCardStarredRequestObj>();
		// CardId is nullable; .Value throws InvalidOperationException when the request
		// omits it, before any manager call runs.
		await MmaManager.CargoCardStarredUpdate(param.CardId.Value, param.Starred);
		return NewApiResult();
	}

	/// <summary>
	/// Each handler deserializes the request, awaits the card manager, then returns the plain
	/// success result, so any exception from the manager propagates instead of a failure result.
	/// </summary>
	public async Task<ApiResult> CargoCardDelete(ApiParams apiParams) {
		var param					= apiParams.ParseFirstParameter<MmaCardsDeletedRequestObj>();
		await MmaManager.CargoCardDelete(ParseCardIds(param.Cards), param.Deleted);
		return NewApiResult();
	}

    /// <summary>
    /// Each handler deserializes the page's JSON, hands it to the shared MmaManagerVM and reports
    /// success once the view model's task completes.
    /// </summary>
    public async Task<ApiResult> CreateCardMemo(ApiParams apiParams)
    {
        var obj = apiParams.ParseFirstParameter<MmaCardMemoRequestObj>();
        var vm = MmaManager;
        // CardId.Value throws when the request carries no CardId, so the page must always send one.
        await vm.CreateCardMemo(obj.CardId.Value, obj.Memo);

        return NewApiResult();
    }

    public async Task<ApiResult> RestoreCardsDeleted(ApiParams apiParams)
    {
        var obj = apiParams.ParseFirstParameter<MmaCardsDeletedRequestObj>();
        var vm = MmaManager;
        await vm.RestoreCardsDeleted(ParseCardIds(obj.Cards));

        return NewApiResult();
    }

    /// <summary>
    /// 메일 미분석 뷰 내용
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaUnanalyzedMail(Jaldevo.App.Web.ApiParams _params)
    {
        MmaUnanalyzedMailRequestObj a = _params.ParseFirstParameter<MmaUnanalyzedMailRequestObj>();

        string result;

        result = await MmaManager.GetUnanalyzedMailContent(a.AccountSid, a.MailSid);

        MmaUnanalyzedMailContentObj obj = new MmaUnanalyzedMailContentObj();

        obj.Details = result;

        return ApiResult.Ok(obj);
    }

    /// <summary>
    /// The account's mails that wait for the analysis, newest first: FetchCount of them (all
    /// without it) that come after the mail listed last (BeforeReceivedDate, BeforeSid) when it is
    /// given, and how many wait.
    /// </summary>
    public ApiResult SearchUnanalyzedMails(ApiParams _params)
    {
        var a = _params.ParseFirstParameter<MmaUnanalyzedMailSearchRequestObj>();
        var waiting = MmaManager.Manager.FindPendingMails(a.AccountSid);
        var result = new MmaUnanalyzedMailSearchResultObj { TotalCount = waiting.Count };
        result.Items.AddRange(waiting.Where(m => a.BeforeReceivedDate == null || m.Date < a.BeforeReceivedDate || (m.Date == a.BeforeReceivedDate && string.CompareOrdinal(m.MessageId, a.BeforeSid) < 0))
            .OrderByDescending(m => m.Date).ThenByDescending(m => m.MessageId, System.StringComparer.Ordinal).Take(a.FetchCount > 0 ? a.FetchCount : waiting.Count)
            .Select(m => MmaUnanalyzedMailObj.Create(new LanvaNo.Types.Mail.MailMessageHeader { Sid = m.MessageId, Subject = m.Subject, From = new LanvaNo.Types.Mail.MailAddress { Email = m.Sender }, ReceivedDate = m.Date })));
        return ApiResult.Ok(result);
    }
}
