using Jaldevo.App.Web;
using Jaldevo.Common;
using LanvaNo.Web.Apps.Mma;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public partial class MmaCardController
{
	private Task<ApiResult> SetTcCardMemo(ApiParams ap)
	{
		// The machine is a struct and Start takes it by ref; the builder boxes it on the first
		// incomplete await, so all fields must be set before Start.
		CardMemoStateMachine2 stateMachine = default(CardMemoStateMachine2);
		// The builder must be created before Start, because Start and the returned Task both go
		// through it.
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.ApiParams = ap;
		// -1 marks the machine as not yet started; the first MoveNext branches on this value, so
		// it must be set before Start.
		stateMachine.State = -1;
		// Start runs the machine on the calling thread until its first incomplete await, so work
		// before that await happens before this method returns.
		stateMachine.Builder.Start(ref stateMachine);
		// The Task comes from the builder, so it completes or faults with whatever the machine
		// sets, including exceptions thrown inside it.
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> SetTcCardsDeleted(ApiParams ap)
	{
		CardsDeletedAltStateMachine stateMachine = default(CardsDeletedAltStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.ApiParams = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> DeleteTcCards(ApiParams ap)
	{
		CardsTotalMachine stateMachine = default(CardsTotalMachine);
		stateMachine.builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.owner = this;
		stateMachine.request = ap;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	private Task<ApiResult> DeleteTcCardsFromFilter(ApiParams ap)
	{
		CardsPagedMachine stateMachine = default(CardsPagedMachine);
		stateMachine.builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.owner = this;
		stateMachine.request = ap;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	private Task<ApiResult> LoadTonnageFilter(ApiParams ap)
	{
		FetchTonnageFilterStateMachine stateMachine = default(FetchTonnageFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Params = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> LoadTonnageFilters(ApiParams ap)
	{
		ListTonnageFilterStateMachine stateMachine = default(ListTonnageFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> CreateTonnageFilter(ApiParams ap)
	{
		CreateTonnageFilterStateMachine stateMachine = default(CreateTonnageFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Request = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> SaveTonnageFilter(ApiParams ap)
	{
		SaveTonnageFilterStateMachine stateMachine = default(SaveTonnageFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Parameters = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> RenameTonnageFilter(ApiParams ap)
	{
		FilterNameAlternateAsyncOperation stateMachine = default(FilterNameAlternateAsyncOperation);
		stateMachine.MethodBuilder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.RequestParams = ap;
		stateMachine.StateCode = -1;
		stateMachine.MethodBuilder.Start(ref stateMachine);
		return stateMachine.MethodBuilder.Task;
	}

	private Task<ApiResult> DeleteTonnageFilter(ApiParams ap)
	{
		DeleteTonnageFilterStateMachine stateMachine = default(DeleteTonnageFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Parameters = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> MoveTonnageFilter(ApiParams ap)
	{
		MoveFilterStateMachine stateMachine = default(MoveFilterStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Request = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> SetTonnageFilterUseAlarm(ApiParams ap)
	{
		MmaFilterAlarmStateMachine stateMachine = default(MmaFilterAlarmStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Request = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private Task<ApiResult> ClearTonnageNewCard(ApiParams ap)
	{
		ClearTonnageNewCardStateMachine stateMachine = default(ClearTonnageNewCardStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<ApiResult>.Create();
		stateMachine.Owner = this;
		stateMachine.Request = ap;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	/// <summary>
	/// Unlike the handlers above, this yields the node list itself rather than an ApiResult, so
	/// callers can use the nodes directly.
	/// </summary>
	private Task<List<MmaFilterNodeObj>> GetTonnageFilterNodes()
	{
		GetTonnageFilterNodesStateMachine stateMachine = default(GetTonnageFilterNodesStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<List<MmaFilterNodeObj>>.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	/// <summary>
	/// This method is not async and hands back the SearchCards task unchanged. An exception from
	/// reading ap.Data or building the expression is therefore thrown to the caller at once rather
	/// than stored in a faulted task.
	/// </summary>
	private Task<ApiResult> SearchTonnageCards(ApiParams ap)
	{
		MmaTonnageSearchRequestObj m = ap.Data.To<MmaTonnageSearchRequestObj>();
		// Keywords go first to keyword text and then to a search expression; the request object is
		// passed along as msg as well.
		return SearchCards(expression: m.Keywords.ToKeywordText().ToSearchExpression(), item: this, msg: m);
	}
}
