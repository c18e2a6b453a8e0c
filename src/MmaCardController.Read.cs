using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;

// A tonnage or cargo card read and starred, and a tonnage card's memo; a mail that waits for the
// analysis: the handlers moved here from MmaCardController.8, .20 and .12 (which stay out of the
// build, written against other models).
public partial class MmaCardController
{
    private async Task<ApiResult> GetTonnageCardDetails(ApiParams p)
    {
        return await _controller.GetTonnageCardDetails(p);
    }

    private async Task<ApiResult> SetTonnageCardRead(ApiParams p)
    {
        return await _controller.SetTonnageCardRead(p);
    }

    private async Task<ApiResult> SetTonnageCardStarred(ApiParams p)
    {
        return await _controller.SetTonnageCardStarred(p);
    }

    private async Task<ApiResult> SetTonnageCardMemo(ApiParams p)
    {
        return await _controller.SetTonnageCardMemo(p);
    }

	public async Task<ApiResult> CargoCardStarredUpdate(ApiParams apiParams) {
		var param					= apiParams.ToBody<MmaCardStarredRequestObj>();
		// CardId is nullable; .Value throws InvalidOperationException when the request
		// omits it, before any manager call runs.
		await _mmaManagerVM.CargoCardStarredUpdate(param.CardId.Value, param.Starred);
		return GetApiResult();
	}

    /// <summary>
    /// 메일 미분석 뷰 내용
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaUnanalyzedMail(Jaldevo.App.Web.ApiParams _params)
    {
        MmaUnanalyzedMailRequestObj a = _params.ToBody<MmaUnanalyzedMailRequestObj>();

        string result;

        result = await MmaManager.GetUnanalyzedMailContent(a.AccountSid, a.MailSid);

        MmaUnanalyzedMailContentObj obj = new MmaUnanalyzedMailContentObj();

        obj.Details = result;

        return ApiResult.Ok(obj);
    }

    /// <summary>What the tonnage card handlers hand their requests to: the analysis that the page works on.</summary>
    private MmaMainCore _controller => mmaMainCore ?? throw new System.InvalidOperationException("The mail analysis has not started.");

    private MmaManagerVM _mmaManagerVM => MmaManager;

    private static ApiResult GetApiResult() => NewApiResult();
}
