/*
 * Handles a cargo save request by parsing the JSON body, loading the item by its index, copying
 * the request fields onto it, saving it and returning that index.
 */
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Card;

public partial class CardApiHandlers
{
    private async Task<ApiResult> CargoSave(ApiParams apiParams)
    {
        var requestObj = apiParams.RequestBody.FromJsonTo<CargoSaveRequestObj>();
        // A missing index becomes its type's default value through GetValueOrDefault, and that
        // default is both looked up here and returned.
        var result = await cargoManager.ManyConfirmAsync(requestObj.CastTo().CargoItemIdx.GetValueOrDefault());

        requestObj.CastTo().SaveToCargoItem(result);
        await cargoManager.ManySaveAsync(result);
        return ApiResult.SuccessValue(requestObj.CastTo().CargoItemIdx.GetValueOrDefault());
    }
}
