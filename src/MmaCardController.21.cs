using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;

public partial class MmaCardController
{
    /// <summary>
    /// Each handler deserializes the page's JSON, hands it to the shared MmaManagerVM and reports
    /// success once the view model's task completes.
    /// </summary>
    public async Task<ApiResult> CreateCardMemo(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardMemoRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // Cid.Value throws when the request carries no Cid, so the page must always send one.
        await vm.CreateCardMemo(obj.Cid.Value, obj.CardItem);

        return Result.Success;
    }

    public async Task<ApiResult> CreateCard(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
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
        await vm.UpdateCard(obj.Cid.Value, obj.CardItem);

        return Result.Success;
    }

    public async Task<ApiResult> CreateFilterAlarm(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaFilterAlarmRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        await vm.CreateFilterAlarm(obj.Cid.Value, obj.Filter);

        return Result.Success;
    }

    public async Task<ApiResult> UpdateFilterAlarm(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaFilterAlarmRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        await vm.UpdateFilterAlarm(obj.Cid.Value, obj.Filter);

        return Result.Success;
    }

    public async Task<ApiResult> RestoreCardsDeleted(ApiParams apiParams)
    {
        var obj = Factory.FromJson<MmaCardsDeletedRequestObj>(apiParams);
        var vm = Vm<MmaManagerVM>();
        // Restore is scoped by a context built from the request rather than by Cid.
        await vm.RestoreCardsDeleted(NewCtx(obj.Ctx), obj.CardDomainTypes);

        return Result.Success;
    }
}
