using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Mma;
using LanvaNo.Types.Card.Tc;

namespace LanvaNo.Web.Apps.Mma;

/// <summary>
/// A tonnage card's details, item and content, the card read, starred and given a memo, and a
/// filter's cards deleted, as the TC cards are (MmaCardController.TcFilters, .TonnageFilters): the marks and deletes
/// through the card database's procedures.
/// </summary>
internal partial class MmaMainCore
{
    /// <summary>The tonnage card with the mail text it was read from and its memo.</summary>
    public async Task<ApiResult> GetTonnageCardDetails(ApiParams p)
    {
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        var record = await Service.GetCardAsync<MmaTonnageRecordWithMail>(TonnageKey, tonnageObj?.Id ?? 0) ?? throw new System.InvalidOperationException("The card no longer exists.");
        return ApiResult.Success(new Dictionary<string, object>()).SetData("tonnage", new { Card = MmaTonnageCardObj.From(record), record.Details, record.Memo });
    }

    /// <summary>Sets the tonnage card read.</summary>
    public async Task<ApiResult> SetTonnageCardRead(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        await JaldevoDb.ExecProcAsync(new CallSetTonnageCardReadProcObj() { UID_TNC = tonnageObj?.Id, UID_PERSON = cs.VC_USERID, });
        return ApiResult.Success(new Dictionary<string, object>());
    }

    /// <summary>Sets or clears the tonnage card's star.</summary>
    public async Task<ApiResult> SetTonnageCardStarred(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        await JaldevoDb.ExecProcAsync(new CallSetTonnageCardStarredProcObj() { UID_PERSON = cs.VC_USERID, UID_TNC = tonnageObj?.Id });
        return ApiResult.Success(new Dictionary<string, object>());
    }

    /// <summary>The tonnage card as a list shows it.</summary>
    public async Task<ApiResult> GetTonnageCardItem(ApiParams p)
    {
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        var record = await Service.GetCardAsync<MmaTonnageRecordWithMail>(TonnageKey, tonnageObj?.Id ?? 0) ?? throw new System.InvalidOperationException("The card no longer exists.");
        return ApiResult.Success(new Dictionary<string, object>()).SetData("tonnage", MmaTonnageCardObj.From(record));
    }

    /// <summary>What a search list shows over the tonnage card: the text of its mail.</summary>
    public async Task<ApiResult> GetTonnageCardContent(ApiParams p)
    {
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        var record = await Service.GetCardAsync<MmaTonnageRecordWithMail>(TonnageKey, tonnageObj?.Id ?? 0);
        return ApiResult.Success(new Dictionary<string, object>()).SetData("content", record?.Details ?? string.Empty);
    }

    /// <summary>Deletes the tonnage cards that the filter admits; answers how many.</summary>
    public async Task<ApiResult> DeleteTonnageCardsFromFilter(ApiParams p)
    {
        var filterObj = p.GetParam<MmaTonnageFilterObj>("filter", null);
        var cards = await SearchTonnageCards(filterObj?.ToTonnageFilter(), new string[0], new MmaSearchRequestObj());
        var resultObj = await JaldevoDb.ExecProcsync<CallDeleteCardsObj>(new CallDeleteTonnageCardsProcObj() { UID_TNCS = cards.Items.Select(c => c.Id).ToList() });
        return ApiResult.Success(new Dictionary<string, object>()).SetData("count", resultObj.Res);
    }

    public async Task<ApiResult> SetTonnageCardMemo(ApiParams p)
    {
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        await JaldevoDb.ExecProcAsync(new CallSetTonnageCardMemoProcObj() { UID_TNC = tonnageObj?.Id, MEMO = p.GetParam<string>("memo", null) });
        return ApiResult.Success(new Dictionary<string, object>());
    }
}
