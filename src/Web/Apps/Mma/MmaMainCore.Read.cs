using System.Collections.Generic;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Mma;

namespace LanvaNo.Web.Apps.Mma;

/// <summary>
/// A tonnage card's details, and the card read, starred and given a memo, as the TC cards are
/// (MmaCardController.6, .7): the marks through the card database's procedures.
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

    public async Task<ApiResult> SetTonnageCardMemo(ApiParams p)
    {
        var tonnageObj = p.GetParam<MmaTonnageCardObj>("tonnage", null);
        await JaldevoDb.ExecProcAsync(new CallSetTonnageCardMemoProcObj() { UID_TNC = tonnageObj?.Id, MEMO = p.GetParam<string>("memo", null) });
        return ApiResult.Success(new Dictionary<string, object>());
    }
}
