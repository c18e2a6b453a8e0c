/*
 * Serves filter data from MmaManagerVM to the web layer. Single-filter lookups parse the first
 * request parameter as MmaFilterRequestObj, unwrap its FilterId and return the manager's entity
 * through Result. Whole-list endpoints convert each entity with a From method. Tree endpoints
 * instead turn (filter, flag, flag) tuples into flat MmaFilterNodeObj lists and return them
 * unwrapped rather than as ApiResult.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.ViewModel.Mma;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class MmaCardController : AppWebController
{
    /// <summary>
    /// Each TcFilter is converted by MmaTcFilterObj.From in the manager's order; an empty list from
    /// the manager yields an empty result.
    /// </summary>
    public async Task<ApiResult> GetAllTcFilters()
    {
        List<TcFilter> result = await base.ManagerVM<MmaManagerVM>().GetAllTcFilters();
        return Result(result.Select(MmaTcFilterObj.From).ToList());
    }

    /// <summary>
    /// Expects a body with a FilterId; a missing FilterId makes FilterId.Value throw InvalidOperationException
    /// before the manager is asked.
    /// </summary>
    public async Task<ApiResult> GetTcFilter(ApiParams reqParams)
    {
        MmaFilterRequestObj request = reqParams.ParseFirstParameter<MmaFilterRequestObj>();
        TcFilter result = await base.ManagerVM<MmaManagerVM>().GetTcFilter(request.FilterId.Value);
        return Result((object)result);
    }

    /// <summary>
    /// Builds flat nodes for the web view's tree; nodes link to their parent through FilterParentUid,
    /// which is null for a root.
    /// </summary>
    public async Task<List<MmaFilterNodeObj>> GetAvailableTcFilterList()
    {
        List<MmaFilterNodeObj> filterNodeObjList = new List<MmaFilterNodeObj>();
        List<(TcFilter, bool, bool)> filterData = await base.ManagerVM<MmaManagerVM>().GetAllTcFilterListInCompany();
        // Item2 goes to IsUsing and Item3 to IsHidden, so the tuple order the manager returns must
        // stay fixed; nodes keep the manager's order.
        foreach ((TcFilter, bool, bool) valueTuple in filterData)
        {
            TcFilter source = valueTuple.Item1;
            List<MmaFilterNodeObj> mmaFilterNodeObjList = filterNodeObjList;
            MmaFilterNodeObj mmaFilterNodeObj = new MmaFilterNodeObj();
            int? nullable = source.Id;
            // A filter without an Id throws InvalidOperationException here and fails the whole
            // list, not just that node.
            mmaFilterNodeObj.Id = nullable.Value;
            mmaFilterNodeObj.Name = source.Name;
            mmaFilterNodeObj.FilterParentUid = source.ParentId;
            mmaFilterNodeObj.IsUsing = valueTuple.Item2;
            mmaFilterNodeObj.IsHidden = valueTuple.Item3;
            mmaFilterNodeObjList.Add(mmaFilterNodeObj);
        }
        return filterNodeObjList;
    }

    /// <summary>
    /// Like GetTcFilter, a body without FilterId throws at FilterId.Value before the manager is
    /// called.
    /// </summary>
    public async Task<ApiResult> GetMmaTonnageFilter(ApiParams reqParams)
    {
        MmaFilterRequestObj request = reqParams.ParseFirstParameter<MmaFilterRequestObj>();
        MmaTonnageFilter result = await base.ManagerVM<MmaManagerVM>().GetMmaTonnageFilter(request.FilterId.Value);
        return Result((object)result);
    }

    /// <summary>
    /// Builds the same flat parent-linked node list as GetAvailableTcFilterList, but for tonnage
    /// filters, with the same flag mapping.
    /// </summary>
    public async Task<List<MmaFilterNodeObj>> GetAvailableMmaTonnageFilterList()
    {
        List<MmaFilterNodeObj> filterNodeObjList = new List<MmaFilterNodeObj>();
        List<(MmaTonnageFilter, bool, bool)> filterData = await base.ManagerVM<MmaManagerVM>().GetMmaTonnageFilterListInCompany();
        foreach ((MmaTonnageFilter, bool, bool) valueTuple in filterData)
        {
            MmaTonnageFilter source = valueTuple.Item1;
            List<MmaFilterNodeObj> mmaFilterNodeObjList = filterNodeObjList;
            MmaFilterNodeObj mmaFilterNodeObj = new MmaFilterNodeObj();
            int? nullable = source.Id;
            // A tonnage filter without an Id throws here and fails the whole list.
            mmaFilterNodeObj.Id = nullable.Value;
            mmaFilterNodeObj.Name = source.Name;
            mmaFilterNodeObj.FilterParentUid = source.ParentId;
            mmaFilterNodeObj.IsUsing = valueTuple.Item2;
            mmaFilterNodeObj.IsHidden = valueTuple.Item3;
            mmaFilterNodeObjList.Add(mmaFilterNodeObj);
        }
        return filterNodeObjList;
    }

    /// <summary>
    /// Each MmaTonnageFilter is converted by MmaTonnageFilterObj.From in the manager's order.
    /// </summary>
    public async Task<ApiResult> GetAllMmaTonnageFilter()
    {
        List<MmaTonnageFilter> result = await base.ManagerVM<MmaManagerVM>().GetAllMmaTonnageFilter();
        return Result(result.Select(MmaTonnageFilterObj.From).ToList());
    }

    public async Task<ApiResult> GetMmaTonnageRankingFilter(ApiParams reqParams)
    {
        MmaFilterRequestObj request = reqParams.ParseFirstParameter<MmaFilterRequestObj>();
        // Ranking filters share the request body of the other single-filter lookups and need its
        // FilterId the same way.
        MmaTonnageRankingFilter result = await base.ManagerVM<MmaManagerVM>().GetMmaTonnageRankingFilter(request.FilterId.Value);
        return Result((object)result);
    }
}
