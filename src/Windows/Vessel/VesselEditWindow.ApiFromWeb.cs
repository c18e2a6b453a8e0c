#region 선박 편집화면
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Vessel;
using Jaldevo.Types;

namespace LanvaNo.Windows.Vessel
{
	using Vessel = Jaldevo.Types.Vessel;

	public partial class VesselEditWindow
	{
		#region 선박 편집화면 속성

		/// <summary>
		/// 선박 편집 데이터
		/// </summary>
		public Vessel Vessel
		{ get; private set; }

		/// <summary>
		/// 선박 ID
		/// </summary>
		public int VesselId
		{ get; private set; }

		/// <summary>
		/// 저장소 유형 ID
		/// </summary>
		protected override string AppTypeId => nameof(VesselEditWindow);

		#endregion

		#region 선박 편집화면에 관련한 메쏘드

		/// <summary>
		/// 페지를 구성한다.
		/// </summary>
		/// <returns>구성된 페지주소</returns>
		private string BuildPageUrl()
		{
			var app = AppSetting.ReadSetting();
			var controlType = "LanvaNo.Controls.Vessel.Edit.VesselEdit";
			var appTypeId = this.AppTypeId;

			var args = new Dictionary<string, string>();
			args["culture"] = SysConfig.IsClientCulture ? "ko" : "en";
			args["mode"] = modeParam;
			args["vesselId"] = vesselIdParam;
			args["folderId"] = folderIdParam;
			// An empty value, not "false", is sent for an editable window.
			args["readOnly"] = readOnlyParam ? "true" : string.Empty;

			var rawUrl = WebAppUrlHelper.GetAppPageUrl(app, controlType, appTypeId, args);
			return WebAppUrlHelper.GetAbsoluteUrl(PageDirectory, rawUrl);
		}
		#endregion

		#region 선박 편집화면을 여는 메쏘드

		/// <summary>
		/// 선박 편집화면 열기
		/// </summary>
		/// <param name="vesselId">선박 ID</param>
		/// <param name="folderId">폴더 ID</param>
		/// <param name="readOnly">편집 불가 모드 플래그</param>
		/// <param name="owner">부모 윈도우</param>
		public static void Open(int vesselId, int? folderId, bool readOnly = false, System.Windows.Window owner = null)
		{
			// A second Open for the same ship shows and activates the existing window instead of
			// creating another one.
			var window = FindOpenedEditWindow(vesselId);
			if (null != window)
			{
				window.Show();
				window.Activate();
				return;
			}

			EmbeddedBrowserWindow.ShowWindow(new VesselEditWindow(vesselId, folderId, readOnly, owner));
		}

		/// <summary>
		/// 주어진 초기 선박 정보를 화면에 현시하여 수정하게 한다.
		/// </summary>
		/// <param name="initVessel">초기 선박 정보</param>
		/// <param name="owner">부모 윈도우</param>
		public static void OpenWithValues(Vessel initVessel, System.Windows.Window owner = null) =>
			EmbeddedBrowserWindow.ShowWindow(new VesselEditWindow(initVessel, owner));


		/// <summary>
		/// 주어진 초기 선박 정보를 모달로 현시하여 수정하게 한다.
		/// </summary>
		/// <param name="initVessel">초기 선박 정보</param>
		/// <param name="owner">대화창 Owner</param>
		/// <returns>저장된 선박 정보</returns>
		public static Vessel OpenAsDialog(Vessel initVessel, System.Windows.Window owner = null)
		{
			VesselEditWindow window = new VesselEditWindow(initVessel, owner);
			bool? Result = window.ShowDialog();
			// A dialog that is cancelled or closed without a true result yields null, not the ship
			// as it was first given.
			if (true == Result)
			{
				return window.Vessel;
			}
			return null;
		}

		/// <summary>
		/// 이미 열려있는 선박 편집화면이 있는가를 돌린다.
		/// </summary>
		/// <param name="vesselId">선박 Id</param>
		/// <returns>선박 편집화면</returns>
		private static VesselEditWindow FindOpenedEditWindow(int vesselId)
		{
			// Id 0 is never matched, so every open for it creates a new window.
			if (0 == vesselId) return null;

			// The reused window must be loaded and not built from initial values, so a window
			// being closed or a window holding unsaved values is never brought back.
			return System.Windows.Application.Current.Windows.OfType<VesselEditWindow>().FirstOrDefault(x =>
				x.VesselId == vesselId
				&& null == x.initVessel
				&& x.IsLoaded);
		}

		/// <summary>
		/// 화면을 초기화한다.
		/// </summary>
		/// <param name="owner">Owner</param>
		private void Initialize(System.Windows.Window owner)
		{
			Title = L10n.Text("선박 편집");
			Width = WindowWidthConfig.Custom;
			WindowStyle = System.Windows.WindowStyle.None;
			Owner = owner ?? System.Windows.Application.Current.MainWindow;
		}

		#endregion

		#region 웹에서 호출되는 메쏘드

		/// <summary>
		/// 웹에서 호출되는 메쏘드로서 실지 처리는 <see cref="SubMethodsFromWeb"/>에 의해 호출된다.
		/// </summary>
		/// <param name="param">메쏘드 파라메터</param>
		/// <returns>처리결과 값</returns>
		public override async Task<ApiResult> ApiFromWeb(ApiParams param)
		{
			var apiMethod = param.GetParamValue("method");

			switch (apiMethod)
			{
				case "getInitialVessel":
					return GetInitialVessel();
				case "editVessel":
					return EditVessel(param);
				// Only a window built with initial values answers this request itself, returning
				// those values instead of asking the handler to load a stored ship.
				case nameof(VesselApi.GetVesselEditData) when null != initVessel:
					return GetInitialVessel();
				default:
					{
						var result = await vesselHandler.SubMethodsFromWeb(param);

						SetVesselIfSaved(apiMethod, result);

						return result;
					}
			}
		}

		private ApiResult GetInitialVessel()
		{
			//If it's not called by 'Open' method, then 'initVessel' property is set.
			Vessel vessel = initVessel ?? VesselApi.GetInitialValues();
			return new Api<Vessel>(vessel);
		}

		private ApiResult EditVessel(ApiParams param)
		{
			var editRequest = JsonApiHelper.DeserializePart<EditRequestObj>(param.GetParamValue(nameof(EditRequestObj)));
			// Any refresh_type other than "change" leaves the window open, and an empty result is
			// still returned.
			if (editRequest.refresh_type == "change")
			{
				// The close or dialog result is marshalled to the UI thread, because this request
				// can arrive while the UI thread is not the caller.
				ThreadCallbackHelper.CallUIThreadLaterOrNow(() =>
				{
					// In silent mode the window ends as a dialog, and its result is true only when
					// might_delete is "true"; otherwise the window simply closes.
					if (IsSilentMode)
						DialogResult = editRequest.might_delete == "true";
					else
						Close();
				});
			}

			return new Api();
		}

		private void SetVesselIfSaved(string apiMethod, ApiResult result)
		{
			// Only these two methods carry a ship in their result, so every other method leaves
			// Vessel unchanged.
			if (apiMethod != nameof(VesselApi.GetVesselEditData) && apiMethod != nameof(VesselApi.Delete))
				return;

			// This cast assumes Data is a Vessel or null for both methods.
			var savedVessel = (Vessel)result.Data;

			//Update the vessel info of this window
			ThreadCallbackHelper.CallUIThreadLaterOrNow(() => Vessel = savedVessel);
		}
		#endregion
	}
}
#endregion
