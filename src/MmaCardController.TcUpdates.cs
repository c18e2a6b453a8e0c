/*
 * Card and alarm update handlers that all go through the shared _mmaManagerVM. Each converts the
 * request with ToObject into its request type, awaits one view model call with ids unwrapped by
 * .Value, and returns GetApiResult(). A missing id throws before the view model is reached, and an
 * exception from the view model propagates. GetApiResult therefore runs only after a completed
 * update.
 */
using DevExpress.XtraScheduler;
using Ical.Net;
using Newtonsoft.Json;
using Jaldevo.App.Extentions;
using Jaldevo.App.View;
using Jaldevo.App.ViewModel;
using Jaldevo.App.Web;
using Jaldevo.App.Web.Authentications;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Common;
using LanvaNo.Web.Apps.Fds;
using LanvaNo.Web.Apps.File;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Threading.Tasks;
using System.Windows;

#nullable enable

public partial class MmaCardController {

	public async Task<ApiResult> CargoAlarmSetFilter(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaFilterAlarmRequestObj>();
		// IsOnlyAlarm is forwarded as received; UserProjectId must be present.
		await _mmaManagerVM.CargoAlarmSetFilter(param.UserProjectId.Value, param.IsOnlyAlarm);
		return GetApiResult();
	}

	public async Task<ApiResult> TcCardMemoUpdate(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaCardMemoRequestObj>();
		// A missing MmaCardMemoId throws here; Memo is forwarded as received, including null or
		// empty.
		await _mmaManagerVM.TcCardMemoUpdate(param.MmaCardMemoId.Value, param.Memo);
		return GetApiResult();
	}

	public async Task<ApiResult> TcCardUpdate(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaCardRequestObj>();
		// The card id is taken separately from ToModel(), so the id used for the update is the
		// request's MmaCardId.
		await _mmaManagerVM.TcCardUpdate(param.MmaCardId.Value, param.ToModel());
		return GetApiResult();
	}

	public async Task<ApiResult> TcCardStarredUpdate(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaCardStarredRequestObj>();
		// The starred flag is keyed by UserProjectId rather than by a card id.
		await _mmaManagerVM.TcCardStarredUpdate(param.UserProjectId.Value, param.IsStarred);
		return GetApiResult();
	}

	public async Task<ApiResult> TcCardDelete(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaCardsDeletedRequestObj>();
		// The user model is built through GetUserModelFromData instead of .Value, so a missing
		// UserProjectId is not rejected at this line. CardIds are passed as received.
		await _mmaManagerVM.TcCardDelete(GetUserModelFromData(param.UserProjectId), param.CardIds);
		return GetApiResult();
	}

	public async Task<ApiResult> TcAlarmSetFilter(ApiParams apiParams) {
		var param					= apiParams.ToObject<MmaFilterAlarmRequestObj>();
		// Same request and shape as CargoAlarmSetFilter, but routed to the TC alarm call.
		await _mmaManagerVM.TcAlarmSetFilter(param.UserProjectId.Value, param.IsOnlyAlarm);
		return GetApiResult();
	}
}
