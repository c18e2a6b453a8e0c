/*
 * Web API handlers for the analysis cards' ranking and AIS filters. Each reads its request object
 * from the parameters, awaits one MmaManager query, maps the result to a transfer object and
 * returns it with ApiResult.Ok. Nothing is kept between calls. The ranking pair answers two
 * questions about a port and berth range: the ranked tonnage with its mails, and whether the
 * ranking is blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Common;
using Jaldevo.Surface.Api;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Mma.Ais;
using LanvaNo.ViewModel.Mma;
using Jaldevo.Toolkit;
using LanvaNo.Types.Mma;
using LanvaNo.Types;
using LanvaNo.Entity.Card.Analyze.FilterCardEntities;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Web.Apps.Ais;
using LanvaNo.ViewModel.Ports;
using LanvaNo.CC.Mma.Work;
using LanvaNo.Web.Apps.Message;
using LanvaNo.CC.Mma.Types;
using LanvaNo.Helper.Card.Analyze.FilterCard;
using LanvaNo.App.Mma.Cards;

public partial class MmaCardController
{
    #region 보유선사 필터
    /// <summary>
    /// 보유선사 랭킹 필터_포트 필터 적용 == false
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaTonnageRankingFilterCard(Jaldevo.App.Web.ApiParams _params)
    {
        MmaTonnageRankingFilterCardRequestObj a = _params.GetParams<MmaTonnageRankingFilterCardRequestObj>();

        // ZipCode.Value throws when the request carries no zip code. The port and berth range
        // values are passed on as received.
        MmaTonnageRecordWithMail result = await MmaManager.GetMmaRankingtonnerCountWithMailAsync(a.ZipCode.Value, a.PortNumber, a.BerthNumberStart, a.BerthNumberEnd);

        return ApiResult.Ok(MmaTonnageRecordWithMailObj.From(result));
    }

    /// <summary>
    /// 보유선사 랭킹 필터_포트 필터 적용 == false
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaTonnageRankingFilter(Jaldevo.App.Web.ApiParams _params)
    {
        MmaTonnageRankingFilterRequestObj a = _params.GetParams<MmaTonnageRankingFilterRequestObj>();

        // The reason can be null; it is still handed to Set_RankingBlockReason, and the response
        // object is returned either way.
        RankingBlockReason? result = await MmaManager.GetRankingBlockReason(a.PortNumber, a.BerthNumberStart, a.BerthNumberEnd);

        MmaRankingBlockCheckObj obj = new MmaRankingBlockCheckObj();

        obj.Set_RankingBlockReason(result);

        return ApiResult.Ok(obj);
    }

    /// <summary>
    /// AIS 필터 APP
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaAisFilter(Jaldevo.App.Web.ApiParams _params)
    {
        MmaFilterRequestObj a = _params.GetParams<MmaFilterRequestObj>();

        // Needs a zip code as well; without one the call throws before MmaManager is reached.
        AisFilter result = await MmaManager.GetAisFilterJArrayData(a.ZipCode.Value);

        MmaAisFilterObj aisFilter = MmaAisFilterObj.From(result);

        return ApiResult.Ok(aisFilter);
    }

    /// <summary>
    /// AIS 필터 리스트
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaAisFilterList(Jaldevo.App.Web.ApiParams _params)
    {
        List<AisFilter> result = await MmaManager.GetAisFilterList();

        // Maps every filter in the manager's order; an empty list gives an empty list.
        return ApiResult.Ok(result.Select(MmaAisFilterObj.From).ToList());
    }

    /// <summary>
    /// AIS 디바이스 목록(실시간 검색)
    /// </summary>
    public async Task<Jaldevo.App.Web.ApiResult> MmaAisVessel(Jaldevo.App.Web.ApiParams _params)
    {
        MmaFilterRequestObj a = _params.GetParams<MmaFilterRequestObj>();

        var result = await MmaManager.GetAisVesselList(a.ZipCode.Value);
        // Each vessel is mapped one to one, so the response keeps the count and order of the
        // manager's list.
        return ApiResult.Ok(result.Select(v => MmaAisVesselObj.From(v)).ToList());
    }
    #endregion
}
