using System;
using System.Threading.Tasks;
using Jaldevo.Address;
using Jaldevo.App;
using Jaldevo.App.Web;
using Jaldevo.App.Web.Controllers;
using LanvaNo.Backend.Types.Message.Home;

using LanvaNo.Backend.Types.Message.Chartering;

using LanvaNo.Controls.TonnageListEditor;

using LanvaNo.Controls.CargoListEditor;

using LanvaNo.Controls.TcListEditor;

using LanvaNo.FormModel;

using LanvaNo.Types.Card;

using LanvaNo.Types.Card.Cargo;

using LanvaNo.Types.Card.Tc;

using LanvaNo.Types.Card.Tonnage;

using LanvaNo.Types.Filters;

using LanvaNo.Types.Filters.List;

using LanvaNo.ViewModel.Charterings;

using LanvaNo.ViewModel.Charterings.CardsList;

using LanvaNo.ViewModel.Mma;

using LanvaNo.ViewModel.Standards;

using LanvaNo.Web.Apps.Mma;

using Jaldevo.Net.API;

public partial class MmaCardController
{
  /// <summary>
  /// Получает запрос на поиск судна в AIS по IMONo и шаблон записи в Memo для размещения в информации для диспетчера
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> GetAisVesselMemo(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaAisVesselMemoRequestObj>();

    // Imo is nullable in the request and .Value throws when the page omits it; the memo result is
    // not returned here, only OK.
    await view_model.GetAisVesselMemo(request.Imo.Value, request.PrincipalCode);

    return ApiResult.OK();
  }

  /// <summary>
  /// Получает запрос на сохранение CargoItem
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> CargoSave(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaCargoSaveRequestObj>();

    // The card is loaded by its id before the request's values are applied, so fields the page
    // does not send keep the stored values; a request without CargoID throws on .Value here.
    var cargo = await view_model.GetCargoItemById(request.CargoItemValue.CargoID.Value);

    // ApplyTo must run after the load and before the save, otherwise the stored card would
    // overwrite the edits or the save would write the unchanged card.
    request.CargoItemValue.ApplyTo(cargo);

    await view_model.CargoSave(cargo);

    // The id is read from the loaded object after the save, so the page gets the id the save left
    // on it.
    return ApiResult.OK(cargo.CargoID);
  }

  /// <summary>
  /// Получает запрос на сохранение настроек поиска Cargo
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> SaveCargoFilter(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaSaveCargoFilterRequestObj>();

    // The page's option object is converted to the search options type the view model stores.
    await view_model.SaveCargoFilter(request.CargoSearchOptionValue.ToSearchOptions());

    return ApiResult.OK();
  }

  /// <summary>
  /// Получает запрос на сохранение TcItem
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> TcSave(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaTcSaveRequestObj>();

    // As with cargo: load the stored TC card first, then overlay the request; TcID must be present
    // or .Value throws.
    var tc = await view_model.GetTcItemById(request.TcItemValue.TcID.Value);

    request.TcItemValue.ApplyTo(tc);

    await view_model.TcSave(tc);

    return ApiResult.OK(tc.TcID);
  }

  /// <summary>
  /// Получает запрос на сохранение настроек поиска Tc
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> SaveTcFilter(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaSaveTcFilterRequestObj>();

    await view_model.SaveTcFilter(request.TcSearchOptionValue.ToSearchOptions());

    return ApiResult.OK();
  }

  /// <summary>
  /// Получает запрос на сохранение TonnageItem
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> TonnageSave(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaTonnageSaveRequestObj>();

    // As with cargo: load the stored tonnage card first, then overlay the request; TonnageID must
    // be present or .Value throws.
    var tonnage = await view_model.GetTonnageItemById(request.TonnageItemValue.TonnageID.Value);

    request.TonnageItemValue.ApplyTo(tonnage);

    await view_model.TonnageSave(tonnage);

    return ApiResult.OK(tonnage.TonnageID);
  }

  /// <summary>
  /// Получает запрос на сохранение настроек поиска Tonnage
  /// </summary>
  /// <param name="params">Запрос</param>
  /// <returns>Результат</returns>
  async Task<ApiResult> SaveTonnageFilter(ApiParams @params) 
  {

    var request = @params.GetRequestObject<MmaSaveTonnageFilterRequestObj>();

    await view_model.SaveTonnageFilter(request.TonnageSearchOptionValue.ToSearchOptions());

    return ApiResult.OK();
  }

}
