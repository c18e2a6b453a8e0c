/*
 * Server-side handlers for TC filters and TC cards. Each reads the caller's user id from the
 * client option and a filter or card object from named parameters. It then fills a
 * stored-procedure object, runs it through JaldevoDb and puts the mapped result into a new
 * ApiResult under a fixed key. Filters are stored as text through TcFilter.Serialize. A search
 * builds a TcSearchOption from the request and sends it serialized in one procedure call.
 * GetFilterTree builds the node list for the MST_FLT filter hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.App.Web;
using LanvaNo.Types.Card;

public partial class MmaCardController
{
    #region [[ Tc 서버 ]]

    #region [[ TC 필터 ]]

    /// <summary>
    /// TC 필터 생성
    /// </summary>
    private async Task<ApiResult> CreateTcFilter(ApiParams p)
    {
        // The client option supplies VC_USERID, which the procedure receives as the filter's
        // owner.
        var cs = p.GetClientOption<MessageClientOptionObj>();
        // A missing "filter" parameter gives null, which then sends a null FILTER to the
        // procedure.
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);

        // The request object is first converted with ToTcFilter, and only that converted form is
        // serialized.
        var procObj = new CallTcInsertFilterProcObj() {
            UID_PERSON = cs.VC_USERID,
            FILTER = filterObj == null ? null : TcFilter.Serialize(filterObj.ToTcFilter()),
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallTcInsertFilterObj>(procObj);

        var result = NewApiResult();
        // The response carries the row returned by the procedure, not the object the client sent.
        result.SetData("filter", MmaTcFilterObj.From(resultObj.Res));

        return result;
    }

    /// <summary>
    /// TC 필터 저장
    /// </summary>
    private async Task<ApiResult> SaveTcFilter(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);

        // The update is keyed by the filter's Id alone; with no filter, both the id and FILTER are
        // null.
        var procObj = new CallTcUpdateFilterProcObj() {
            UID_FLT = filterObj?.Id,
            FILTER = filterObj == null ? null : TcFilter.Serialize(filterObj.ToTcFilter()),
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallTcUpdateFilterObj>(procObj);

        var result = NewApiResult();
        result.SetData("filter", MmaTcFilterObj.From(resultObj.Res));
        return result;
    }

    /// <summary>
    /// TC 필터 이름 변경
    /// </summary>
    private async Task<ApiResult> RenameTcFilter(ApiParams p)
    {
        // A rename needs only the id and new name; no user id is sent.
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);

        var procObj = new CallTcUpdateFilterNmProcObj() {
            UID_FLT = filterObj?.Id,
            NM_FILTER = filterObj?.Name,
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallTcUpdateFilterNmObj>(procObj);

        var result = NewApiResult();
        result.SetData("filter", MmaTcFilterObj.From(resultObj.Res));
        return result;
    }

    /// <summary>
    /// TC 필터 삭제
    /// </summary>
    private async Task<ApiResult> DeleteTcFilter(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);

        // The delete sends both the user and the filter id.
        var procObj = new CallTcDeleteFilterProcObj() {
            UID_PERSON = cs.VC_USERID,
            UID_FLT = filterObj?.Id,
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallTcDeleteFilterObj>(procObj);

        var result = NewApiResult();
        // The response holds only the name of the procedure result's working table, not a filter.
        result.SetData("tableName", resultObj.TableAdp.WorkingTable.TableName);
        return result;
    }

    /// <summary>
    /// 필터 이동
    /// </summary>
    private async Task<ApiResult> MoveTcFilter(ApiParams p)
    {
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);
        // The new parent comes from a separate "filterParent" parameter; without it UID_FLT_PRT is
        // null.
        var filterParentObj = p.GetParam<MmaTcFilterObj>("filterParent", null);

        var procObj = new CallTcMoveFilterProcObj() {
            UID_FLT = filterObj?.Id,
            UID_FLT_PRT = filterParentObj?.Id,
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallTcMoveFilterObj>(procObj);

        // The procedure's result is not read; an empty ApiResult is returned.
        return NewApiResult();
    }

    /// <summary>
    /// 필터에 설정된 TC 카드 WARNING 사용여부 설정
    /// </summary>
    private async Task<ApiResult> SetTcFilterUseAlarm(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var filterObj = p.GetParam<MmaTcFilterObj>("filter", null);
        // A missing or null "isUseAlarm" becomes false, so such a request turns the alarm off.
        var isUseAlarm = p.GetParam<sbool?>("isUseAlarm", null) ?? false;

        var procObj = new CallSetUseFilterAlarmProcObj()
        {
            UID_PERSON = cs.VC_USERID,
            UID_FLT = filterObj?.Id,
            FG_USE_ALARM = isUseAlarm,
        };
        // Res is set to true before the procedure runs and is not changed afterwards. The reply is
        // therefore true whenever ExecProcAsync returns without throwing; if it throws, the
        // exception propagates.
        var resultObj = new CallSetUseFilterAlarmObj() { Res = true };
        await JaldevoDb.ExecProcAsync(procObj);

        var result = NewApiResult();
        result.SetData("result", resultObj.Res);
        return result;
    }

    #endregion

    #region [[ TC 카드 ]]

    /// <summary>
    /// 신착 TC 카드 UID를 모두 초기화
    /// </summary>
    private async Task<ApiResult> ClearTcNewCard(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        // 프로시저 수행
        var procObj = new CallTcClearIntakeNewCardProcObj() { UID_PERSON = cs.VC_USERID, };
        // The clear is keyed by user only, so all of that user's new-card marks go in one call.
        var resultObj = await JaldevoDb.ExecProcsync<CallTcClearIntakeNewCardObj>(procObj);

        return NewApiResult();
    }

    /// <summary>
    /// TC 카드 검색
    /// </summary>
    private Task<ApiResult> SearchTcCards(ApiParams p)
    {
        var searchObj = p.ParseFirstParameter<MmaTcSearchRequestObj>();
        var filterObj = searchObj.Filter;

        // Hands over to the internal overload, which other callers can also use with a TcFilter
        // they already hold.
        return SearchTcCards(filterObj.ToTcFilter(), searchObj);
    }
    /// <summary>
    /// TC 카드 검색
    /// </summary>
    internal async Task<ApiResult> SearchTcCards(TcFilter filter, MmaSearchRequestObj search)
    {
        // All search settings travel as one serialized option string rather than as separate
        // procedure parameters.
        var option = BuildSearchOption(filter, search);

        var procObj = new CallSearchTcProcObj() {
            OPTION = TcSearchOption.Serialize(option),
        };
        var resultObj = await JaldevoDb.ExecProcsync<CallSearchTcObj>(procObj);

        // Only the first result table is read; each row becomes one card in order, and no rows
        // gives an empty list.
        var tbl = resultObj.TableGr.T1;
        var list = new List<MmaTcCardObj>();
        foreach (var row in tbl)
        {
            list.Add(MmaTcCardObj.From(row));
        }
        var result = NewApiResult();
        result.SetData("list", list);
        return result;
    }
    /// <summary>
    /// Copies the paging, keyword, project, grouping and sort settings unchanged, with no checks or
    /// defaults, and attaches the filter.
    /// </summary>
    private TcSearchOption BuildSearchOption(TcFilter filter, MmaSearchRequestObj search)
    {
        var option = new TcSearchOption();
        option.Top = search.Top;
        option.Skip = search.Skip;
        option.Keyword = search.Keyword;
        option.ProjectGrp = search.ProjectGrp;
        option.Pjso = search.Pjso;
        option.Group = search.Group;
        option.Sorts = search.Sorts;
        option.Filter = filter;
        return option;
    }

    /// <summary>
    /// TC 카드 기본 정보 검색
    /// </summary>
    private async Task<ApiResult> GetTcCardItem(ApiParams p)
    {
        // A missing "tc" parameter gives a null UID_TC for the procedure.
        var tcObj = p.GetParam<MmaTcCardObj>("tc", null);
        var uid = tcObj?.Id;

        // 프로시저 수행
        var procObj = new CallGetTcCardItemProcObj() { UID_TC = uid };
        var resultObj = await JaldevoDb.ExecProcsync<CallGetTcCardItemObj>(procObj);

        var result = NewApiResult();
        result.SetData("tc", MmaTcCardObj.From(resultObj.Res));
        return result;
    }

    /// <summary>
    /// TC 카드 검색용 표시 내용(마우스 오버 툴팁 내용) 검색하여 가져온다
    /// </summary>
    private async Task<ApiResult> GetTcCardContent(ApiParams p)
    {
        var tcObj = p.GetParam<MmaTcCardObj>("tc", null);

        var result = NewApiResult();
        result.SetData("content", "");
        return result;
    }

    /// <summary>
    /// TC 카드 상세 정보 검색
    /// </summary>
    private async Task<ApiResult> GetTcCardDetails(ApiParams p)
    {
        var tcObj = p.GetParam<MmaTcCardObj>("tc", null);
        var uid = tcObj?.Id;

        // 프로시저 수행
        var procObj = new CallGetTcCardDetailsProcObj() { UID_TC = uid };
        var resultObj = await JaldevoDb.ExecProcsync<CallGetTcCardDetailsObj>(procObj);

        var result = NewApiResult();
        // SetData returns the details object itself, so it can be stored in the same expression.
        result.SetData("tc", new TcCardDetailsObj().SetData(resultObj.Res));
        return result;
    }

    /// <summary>
    /// TC의 변경사항을 읽었는지 여부 설정
    /// </summary>
    private async Task<ApiResult> SetTcCardRead(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var tcObj = p.GetParam<MmaTcCardObj>("tc", null);
        var tccUid = tcObj?.Id;

        // 프로시저 수행
        var procObj = new CallSetTcCardReadProcObj() { UID_TCC = tccUid, UID_PERSON = cs.VC_USERID, };
        var resultObj = await JaldevoDb.ExecProcsync<CallSetTcCardReadObj>(procObj);

        return NewApiResult();
    }

    /// <summary>
    /// TC 카드에 대한 즐겨찾기를 설정/취소
    /// </summary>
    private async Task<ApiResult> SetTcCardStarred(ApiParams p)
    {
        var cs = p.GetClientOption<MessageClientOptionObj>();
        var tcObj = p.GetParam<MmaTcCardObj>("tc", null);
        var tccUid = tcObj?.Id;

        // 프로시저 수행
        var procObj = new CallSetTcCardStarredProcObj() { UID_PERSON = cs.VC_USERID, UID_TCC = tccUid };
        var resultObj = await JaldevoDb.ExecProcsync<CallSetTcCardStarredObj>(procObj);

        return NewApiResult();
    }

    #endregion

    #endregion

    #region [[ Tc Mma ]]


    /// <summary>
    /// 트리구조 분류체계 검색
    /// </summary>
    private async Task<List<MmaFilterNodeObj>> GetFilterTree()
    {
        // GetMmaNodes is given the MST_FLT table and a builder called once per uid, name and
        // parent. Only the node named "Root" starts opened. ProjectFilterPath embeds the uid, so
        // uid 7 gives //MST_FLT[@UID='7']. CardFilterPath keeps the literal {FILTER_UID}
        // placeholder instead of the uid.
        return await GetMmaNodes("MST_FLT", (uid, name, parent) => new MmaFilterNodeObj() {
            State = new MmaFilterNodeStateObj { Opened = name == "Root", },
            Icon = "folder.png",
            FilterUid = uid,
            FilterName = name,
            FilterParentUid = parent,
            CanRename = true,
            CanDelete = true,
            CanMove = true,
            CanInsert = true,
            ProjectFilterPath = "//MST_FLT[@UID='" + uid + "']",
            CardFilterPath = "//MST_FLT[@UID='{FILTER_UID}']",
        });
    }

    #endregion
}
