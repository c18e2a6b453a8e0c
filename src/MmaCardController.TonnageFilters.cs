/*
 * Handles tonnage-filter and Tc-card requests for the controller. Each method reads named values
 * from ApiParams, fills one stored-procedure object, runs it through JaldevoDb and wraps any
 * result in an ApiResult. The methods share no state of their own, so any may be called in any
 * order. Procedures that act per user take the id from the client option's VC_USERID. A missing
 * parameter is not rejected here but becomes a null id or a default sent on to the procedure.
 */
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Mma;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class MmaCardController
{
	/// <summary>
	/// Only the card id and memo text reach the procedure, and the response carries no data. A
	/// missing "tc" sends a null UID_TCC.
	/// </summary>
	private async Task<ApiResult> SetTcCardMemo(ApiParams ap)
	{
		var tcObj = ap.GetParam<MmaTcCardObj>("tc", null);
		var procObj = new CallSetTcCardMemoProcObj() { UID_TCC = tcObj?.Id, MEMO = ap.GetParam<string>("memo", null) };
		await JaldevoDb.ExecProcAsync(procObj);
		return NewApiResult();
	}

	private async Task<ApiResult> SetTcCardsDeleted(ApiParams ap)
	{
		// A missing "tcIds" sends an empty list. A missing "isDeleted" means true, so a bare call
		// marks cards deleted and passing false restores them.
		var procObj = new CallSetTcCardsDeletedProcObj()
		{
			UID_TCCS = ap.GetParam("tcIds", new List<int>()),
			FG_DELETED = ap.GetParam<sbool?>("isDeleted", null) ?? true,
		};
		await JaldevoDb.ExecProcAsync(procObj);
		return NewApiResult();
	}

	private async Task<ApiResult> DeleteTcCards(ApiParams ap)
	{
		var procObj = new CallDeleteTcCardsProcObj() { UID_TCCS = ap.GetParam("tcIds", new List<int>()) };
		// The procedure's Res is returned to the client as "count".
		var resultObj = await JaldevoDb.ExecProcsync<CallDeleteCardsObj>(procObj);
		return NewApiResult().SetData("count", resultObj.Res);
	}

	private async Task<ApiResult> DeleteTcCardsFromFilter(ApiParams ap)
	{
		var filterObj = ap.GetParam<MmaTcFilterObj>("filter", null);
		// Deletes by filter id alone, so a missing "filter" sends a null UID_FLT. The outcome is
		// again reported as "count".
		var procObj = new CallDeleteTcCardsFromFilterProcObj() { UID_FLT = filterObj?.Id };
		var resultObj = await JaldevoDb.ExecProcsync<CallDeleteCardsObj>(procObj);
		return NewApiResult().SetData("count", resultObj.Res);
	}

	private async Task<ApiResult> LoadTonnageFilter(ApiParams ap)
	{
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		// Only the id of the incoming filter is used. The stored row is converted back through
		// MmaTonnageFilterObj.From.
		var resultObj = await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(new CallTonnageGetFilterProcObj() { UID_FLT = filterObj?.Id });
		return NewApiResult().SetData("filter", MmaTonnageFilterObj.From(resultObj.Res));
	}

	private async Task<ApiResult> LoadTonnageFilters(ApiParams ap)
	{
		return NewApiResult().SetData("filters", await GetTonnageFilterNodes());
	}

	private async Task<ApiResult> CreateTonnageFilter(ApiParams ap)
	{
		var cs = ap.GetClientOption<MessageClientOptionObj>();
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		// The new filter belongs to the calling user. Its content is converted with
		// ToTonnageFilter and serialized before storing, and a null "filter" stores a null FILTER.
		var procObj = new CallTonnageInsertFilterProcObj()
		{
			UID_PERSON = cs.VC_USERID,
			FILTER = filterObj == null ? null : MmaTonnageFilter.Serialize(filterObj.ToTonnageFilter()),
		};
		var resultObj = await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(procObj);
		return NewApiResult().SetData("filter", MmaTonnageFilterObj.From(resultObj.Res));
	}

	private async Task<ApiResult> SaveTonnageFilter(ApiParams ap)
	{
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		// Overwrites the serialized content of the filter with the given id. Unlike creation, no
		// user id is sent.
		var procObj = new CallTonnageUpdateFilterProcObj()
		{
			UID_FLT = filterObj?.Id,
			FILTER = filterObj == null ? null : MmaTonnageFilter.Serialize(filterObj.ToTonnageFilter()),
		};
		var resultObj = await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(procObj);
		return NewApiResult().SetData("filter", MmaTonnageFilterObj.From(resultObj.Res));
	}

	private async Task<ApiResult> RenameTonnageFilter(ApiParams ap)
	{
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		// Sends only the id and name, leaving the stored filter content untouched.
		var procObj = new CallTonnageUpdateFilterNmProcObj() { UID_FLT = filterObj?.Id, NM_FILTER = filterObj?.Name };
		var resultObj = await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(procObj);
		return NewApiResult().SetData("filter", MmaTonnageFilterObj.From(resultObj.Res));
	}

	private async Task<ApiResult> DeleteTonnageFilter(ApiParams ap)
	{
		var cs = ap.GetClientOption<MessageClientOptionObj>();
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		var procObj = new CallTonnageDeleteFilterProcObj() { UID_PERSON = cs.VC_USERID, UID_FLT = filterObj?.Id };
		var resultObj = await JaldevoDb.ExecProcsync<CallTonnageFilterObj>(procObj);
		// The reply holds the name of the working table from the result, not the filter itself.
		return NewApiResult().SetData("tableName", resultObj.TableAdp.WorkingTable.TableName);
	}

	private async Task<ApiResult> MoveTonnageFilter(ApiParams ap)
	{
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		var filterParentObj = ap.GetParam<MmaTonnageFilterObj>("filterParent", null);
		// A missing "filterParent" sends a null UID_FLT_PRT.
		await JaldevoDb.ExecProcAsync(new CallTonnageMoveFilterProcObj() { UID_FLT = filterObj?.Id, UID_FLT_PRT = filterParentObj?.Id });
		return NewApiResult();
	}

	private async Task<ApiResult> SetTonnageFilterUseAlarm(ApiParams ap)
	{
		var cs = ap.GetClientOption<MessageClientOptionObj>();
		var filterObj = ap.GetParam<MmaTonnageFilterObj>("filter", null);
		var procObj = new CallSetUseFilterAlarmProcObj()
		{
			UID_PERSON = cs.VC_USERID,
			UID_FLT = filterObj?.Id,
			FG_USE_ALARM = ap.GetParam<sbool?>("isUseAlarm", null) ?? false,
		};
		var resultObj = await JaldevoDb.ExecProcsync<CallSetUseFilterAlarmObj>(procObj);
		return NewApiResult().SetData("result", resultObj.Res);
	}

	private async Task<ApiResult> ClearTonnageNewCard(ApiParams ap)
	{
		var cs = ap.GetClientOption<MessageClientOptionObj>();
		// Takes only the caller's user id, so it clears new-card state for that user alone.
		await JaldevoDb.ExecProcAsync(new CallTonnageClearIntakeNewCardProcObj() { UID_PERSON = cs.VC_USERID });
		return NewApiResult();
	}

	private Task<List<MmaFilterNodeObj>> GetTonnageFilterNodes()
	{
		// Builds the tree from the "MST_TON_FLT" source. Each node uses the filter uid as both Id
		// and FilterUid, and every node may be renamed, deleted, moved and inserted into.
		return GetMmaNodes("MST_TON_FLT", (uid, name, parent) => new MmaFilterNodeObj() {
			Id = uid,
			Name = name,
			FilterUid = uid,
			FilterName = name,
			FilterParentUid = parent,
			CanRename = true,
			CanDelete = true,
			CanMove = true,
			CanInsert = true,
		});
	}

	private Task<ApiResult> SearchTonnageCards(ApiParams ap)
	{
		MmaTonnageSearchRequestObj m = ap.Data.To<MmaTonnageSearchRequestObj>();
		// The request keyword becomes a search expression, and the shared SearchCards gets the
		// whole request plus this controller.
		return SearchCards(expression: m.Keyword.ToKeywordText().ToSearchExpression(), item: this, msg: m);
	}
}
