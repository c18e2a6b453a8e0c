/*
 * Turns API calls into card data work. The save methods build a fresh cargo or TC item from a
 * factory, copy the request data into it and save it with the context taken from this handler
 * instance. The read methods wrap service results in a success ApiResult. The search calls hand
 * the raw parameters to a newly created search handler and run it on the thread pool.
 */
using Jaldevo.App.Web;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Vessel;
using LanvaNo.Web.Apps.Card;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// 카드데이터 정보를 처리합니다.
/// </summary>
public partial class CardApiHandlers
{
    Task<CargoRecord> SaveCargoRecordAsync(CargoSaveRequestObj c, int? s, CardMailInfo m = null)
    {
        CargoItem i = CargoCardFactory.Create();
        // The converted request item is copied onto the new factory instance, so the saved object
        // is the factory-created one, not the item returned by GetItem.
        SelfInstanceHolder265.CopyTo(SelfInstanceHolder264.GetItem(c), i);
        return SelfInstanceHolder266.SaveCargoAsync(SelfInstanceHolder250.GetContext(this), i, s, m);
    }

    ApiResult GetDefaultSettings(ApiParams a)
    {
        return ApiResultWrapper.Success(SelfInstanceHolder267.GetDefaultSettings());
    }

    Task<TcRecord> SaveTcRecordAsync(TcSaveRequestObj c, int? s, CardMailInfo m = null)
    {
        TcItem i = TcCardFactory.Create();
        SelfInstanceHolder269.CopyTo(SelfInstanceHolder268.GetItem(c), i);
        return SelfInstanceHolder270.SaveTcAsync(SelfInstanceHolder250.GetContext(this), i, s, m);
    }

    private List<LabelNodeObj> ToLabelObjects(List<CardLabelNode> labels)
    {
        // LINQ Select throws on a null list, so callers must pass a list, which may be empty.
        return labels.Select(MapLabelNode).ToList();
    }

    ApiResult GetVesselList(ApiParams a)
    {
        List<VesselItem> l = SelfInstanceHolder271.GetVesselItems(SelfInstanceHolder250.GetContext(this));

        return ApiResultWrapper.Success(l.Select(VesselItemMapper.Instance.MapVesselItem).ToList());
    }

    ApiResult GetCardAreaMarkers(ApiParams a)
    {
        var q = RequestBinder.Bind<CardAreaMarkersRequestObj>(ApiParamsMapper.Map(a));
        // The marker language comes from the current view-model locale, not from the request
        // parameters.
        return ApiResultWrapper.Success(SingletonHolder078.GetCardAreaMarkers(q, SingletonHolder077.GetLanguage(ViewModelLocator.GetLocale())));
    }

    Task<ApiResult> SearchTcCards(ApiParams a)
    {
        var l = SelfInstanceHolder272.CreateTcSearchHandler();
        // Request and Owner are assigned before Task.Run starts the search on the thread pool.
        l.Request = a; l.Owner = this;
        return Task.Run(l.SearchTcAsync);
    }
    Task<ApiResult> SearchTonnageCards(ApiParams a)
    {
        var l = SelfInstanceHolder273.CreateTonnageSearchHandler();
        l.Request = a; l.Owner = this;
        return Task.Run(l.SearchTonnageAsync);
    }
}
