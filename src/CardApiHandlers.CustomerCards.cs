/*
 * Exposes three async API handlers for customer cards. Each one reads the request package into its
 * request object, converts the CardType with ForCustomerCardType and hands the work to the
 * matching method on CurMgr. GetCardItemsAsync returns the items it gets back, while the two label
 * setters return a bare success result.
 */
using Jaldevo.App.Web;
using LanvaNo.Data.Model.Entities.Card;
using LanvaNo.Entity.Card;
using LanvaNo.Web;
using LanvaNo.Web.Apps.Card;
using System.Threading.Tasks;

public partial class CardApiHandlers
{
    /// <summary>
    /// 任务 - 获取维护单列表数据
    /// </summary>
    /// <param name="pPakcage"></param>
    /// <returns></returns>
    public async Task<ApiResult> GetCardItemsAsync(ApiParams pPakcage)
    {
        // 准备参数
        var lRec = pPakcage.JsonTo<CardItemRequestObj>();
        var lVM = CurMgr;
        // The raw CardType from the request goes through ForCustomerCardType before the manager
        // sees it.
        var lCardType = ForCustomerCardType(lRec.CardType);
        var lType = lRec.Type;
        // Type is nullable, so an absent value is sent as its type's default value rather than
        // null.
        var lCardItems = await lVM.GetCardItemsAsync(lCardType, lType.GetValueOrDefault());
        // Any exception from the manager passes to the caller, so success is only reported after
        // the items load.
        return lCardItems.ApiSuccessResult();
    }

    /// <summary>
    /// 任务 - 设置维护单标签
    /// </summary>
    /// <param name="pPakcage"></param>
    /// <returns></returns>
    public async Task<ApiResult> SetCustomerCardLabelAsync(ApiParams pPakcage)
    {
        var lRec = pPakcage.JsonTo<LabelRequestObj>();
        var lVM = CurMgr;
        var lCardType = ForCustomerCardType(lRec.CardType);
        // An absent CustomerId becomes its type's default value. LabelIds is forwarded exactly as
        // received.
        await lVM.SetCustomerCardLabelAsync(lCardType, lRec.CustomerId.GetValueOrDefault(), lRec.LabelIds);
        return ApiSuccessResult();
    }

    /// <summary>
    /// 任务 - 批量设置维护单标签
    /// </summary>
    /// <param name="pPakcage"></param>
    /// <returns></returns>
    public async Task<ApiResult> BatchSetCustomerCardLabelAsync(ApiParams pPakcage)
    {
        var lRec = pPakcage.JsonTo<LabelCardsRequestObj>();
        var lVM = CurMgr;
        var lCardType = ForCustomerCardType(lRec.CardType);
        // As in the single-card handler, CustomerId falls back to its default value and
        // CardIdLabelIds is forwarded unchanged.
        await lVM.BatchSetCustomerCardLabelAsync(lCardType, lRec.CustomerId.GetValueOrDefault(), lRec.CardIdLabelIds);
        return ApiSuccessResult();
    }
}
