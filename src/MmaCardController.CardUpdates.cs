/*
 * Card and filter-alarm update handlers. Each parses its request with Factory.FromJson, takes the
 * MmaManagerVM through Vm<T>, awaits one call with the card id and payload, and returns
 * Result.Success. Success is returned only after that await. An exception from parsing or from the
 * view model propagates instead, and a request without Cid throws at Cid.Value before the view
 * model is called.
 */
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;

public partial class MmaCardController
{
    public async Task<ApiResult> CreateCard(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // CardItem is passed as received; its content is not checked here.
        await vm.CreateCard(obj.Cid.Value, obj.CardItem);

        return Result.Success;
    }

    public async Task<ApiResult> UpdateCardStarred(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardStarredRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // CardItem is asserted non-null; a request without it reaches the view model as null.
        await vm.UpdateCardStarred(obj.Cid.Value, obj.CardItem!);

        return Result.Success;
    }

    public async Task<ApiResult> UpdateCard(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // Uses the same request type as CreateCard; only the view model method differs.
        await vm.UpdateCard(obj.Cid.Value, obj.CardItem);

        return Result.Success;
    }

    public async Task<ApiResult> CreateFilterAlarm(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaFilterAlarmRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // The filter is forwarded as received, including null.
        await vm.CreateFilterAlarm(obj.Cid.Value, obj.Filter);

        return Result.Success;
    }

    public async Task<ApiResult> UpdateFilterAlarm(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaFilterAlarmRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // Same request type and path as CreateFilterAlarm, so the two differ only in the view
        // model method called.
        await vm.UpdateFilterAlarm(obj.Cid.Value, obj.Filter);

        return Result.Success;
    }

}
