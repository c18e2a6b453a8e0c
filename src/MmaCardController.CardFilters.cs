/*
 * Serves filter lists and matching-card lookups for the Mma card screen, each method reading
 * through the shared Manager and wrapping results in response objects. LoadCardFilters fetches
 * four filter lists in one call and adds a year list, while the single-filter loaders take a year
 * from the deserialized request. GetFilterNodes and FindMatchingCard return plain objects rather
 * than an ApiResult.
 */
using DevExpress.Mvvm;
using Jaldevo.App.Web;
using Jaldevo.Calendar.Types;
using Jaldevo.Calendar.Types.Web;
using LanvaNo.Converters.Sale;
using LanvaNo.Records.Mma;
using LanvaNo.Types.Mma;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Mma;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

public partial class MmaCardController
{
    public async Task<ApiResult> LoadCardFilters()
    {
        var manager = Manager;

        // The four lists arrive together as a tuple, and each is mapped by its own From converter
        // into the matching setter below.
        var (tonnageRankingFilter, tonnageFilter, cargoFilter, tcFilter) = await manager.GetCardFilterList();

        var res = new MmaCardFilterListObj();

        // The year list comes from LoadYearList, not from the manager.
        res.SetYearList(LoadYearList());
        res.SetTonnageRankingFilterList(tonnageRankingFilter.Select(MmaTonnageRankingFilterObj.From).ToList());
        res.SetTonnageFilterList(tonnageFilter.Select(MmaTonnageFilterObj.From).ToList());
        res.SetCargoFilterList(cargoFilter.Select(MmaCargoFilterObj.From).ToList());
        res.SetTcFilterList(tcFilter.Select(MmaTcFilterObj.From).ToList());

        return ApiResult.OK(res);
    }

    /// <summary>
    /// Cargo 정보 가져오기
    /// </summary>
    public async Task<ApiResult> LoadCargoFilter(ApiParams request)
    {
        var param = HttpR<MmaFilterRequestObj>(request); //HttpR:desirealize 된 param을 input으로 입력해주는 곳 
        var mgr = Manager;
        // The request must carry a year, since .Value is read without a check.
        var filter = await mgr.GetCargoFilter(param.GetYear().Value);

        return ApiResult.OK(MmaCargoFilterObj.From(filter));
    }

    /// <summary>
    /// Cargo 필터 목록 load
    /// </summary>
    public async Task<ApiResult> LoadCargoFilters()
    {
        var manager = Manager;
        var list = await manager.GetCargoFilterList();

        // Unlike LoadCargoFilter, this returns every cargo filter, with no year taken from a
        // request.
        return ApiResult.OK(list.Select(MmaCargoFilterObj.From).ToList());
    }

    public async Task<List<MmaFilterNodeObj>> GetFilterNodes()
    {
        var res = new List<MmaFilterNodeObj>();

        var mgr = Manager;

        // Each element is a tuple: Item1 is the filter set, Item2 the use flag and Item3 the show
        // flag.
        var item = await mgr.GetCargoFilterNodeList();

        foreach (var s in item)
        {
            var obj = new MmaFilterNodeObj();

            // Seq.Value is read without a check, so every filter set is expected to have a
            // sequence.
            obj.SetSeq(s.Item1.Seq.Value);
            obj.SetName(s.Item1.Name);
            // The filter set is flattened into an array by FilterConverter for the node's items.
            obj.SetItems(FilterConverter.FilterSetToArray(s.Item1));
            obj.SetUse(s.Item2);
            obj.SetShow(s.Item3);

            res.Add(obj);
        }

        return res;
    }

    public async Task<MmaMatchingCardObj> FindMatchingCard(string type, int projectFormKeyId)
    {
        // The type string picks which manager lookup and converters run, and the same string is
        // echoed back as the card's type.
        switch (type)
        {
            case "중량실측":
                {
                    var asd = await Manager.GetTonnageMatchingCard(projectFormKeyId);
                    var obj = new MmaMatchingCardObj();

                    obj.SetType("중량실측");
                    // Item1 is the matched record, used both for the form and for the use data.
                    obj.SetForm(MmaTonnageRecordObj.From(asd.Item1));
                    obj.SetUseData(TonnageConverter.GetUsedata(asd.Item1));
                    // Item2 from the lookup becomes the modify-form check.
                    obj.SetModifyFormCheck(asd.Item2);
                    // Each case stamps its own fixed HSUESID code on the card.
                    obj.SetHSUESID("HSBTU");

                    return obj;
                }
            case "화물실측":
                {
                    var asd = await Manager.GetCargoMatchingCard(projectFormKeyId);
                    var obj = new MmaMatchingCardObj();

                    obj.SetType("화물실측");
                    obj.SetForm(MmaCargoRecordObj.From(asd.Item1));
                    obj.SetUseData(CargoConverter.GetUsedata(asd.Item1));
                    obj.SetModifyFormCheck(asd.Item2);
                    obj.SetHSUESID("HSTDP");

                    return obj;
                }
            case "컨테이너실측":
                {
                    var asd = await Manager.GetTcMatchingCard(projectFormKeyId);
                    var obj = new MmaMatchingCardObj();

                    obj.SetType("컨테이너실측");
                    obj.SetForm(MmaTcRecordObj.From(asd.Item1));
                    obj.SetUseData(TcConverter.GetUsedata(asd.Item1));
                    obj.SetModifyFormCheck(asd.Item2);
                    obj.SetHSUESID("HSCCF");

                    return obj;
                }
            default:
                // Any other type string throws a plain Exception instead of returning a card.
                throw new Exception("입력 항목을 잘못 입력하였습니다.");
        }
    }

    /// <summary>
    /// Tc 정보 가져오기
    /// </summary>
    public async Task<ApiResult> FetchTcFilter(ApiParams request)
    {
        var param = HttpR<MmaFilterRequestObj>(request);
        var mgr = Manager;
        // Follows the same pattern as LoadCargoFilter, but for the Tc filter, and likewise needs a
        // year in the request.
        var filter = await mgr.GetTcFilter(param.GetYear().Value);

        return ApiResult.OK(MmaTcFilterObj.From(filter));
    }
}
