#region 선박 인쇄화면
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Web;


namespace LanvaNo.Windows.Vessel
{
	/// <summary>
	/// 선박 인쇄화면
	/// </summary>
	public partial class VesselPrintWindow
	{
		#region 선박 인쇄화면 속성

		/// <summary>
		/// 저장소 유형 ID
		/// </summary>
		protected override string AppTypeId => nameof(VesselPrintWindow);

		#endregion

		#region 선박 인쇄화면 페지 구성

		/// <summary>
		/// 페지를 구성한다.
		/// </summary>
		/// <returns>구성된 페지주소</returns>
		private string BuildPageUrl()
		{
			var app = AppSetting.ReadSetting();
			var controlType = "LanvaNo.Controls.Vessel.Print.VesselPrint";
			var appTypeId = this.AppTypeId;

			var args = new Dictionary<string, string>();
			args["culture"] = SysConfig.IsClientCulture ? "ko" : "en";
			args["mode"] = "print";
			// Id 0 sends an empty id, not "vessel_0"; for example, 12 becomes "vessel_12".
			args["vesselId"] = vesselId != 0 ? $"vessel_{vesselId}" : string.Empty;

			var rawUrl = WebAppUrlHelper.GetAppPageUrl(app, controlType, appTypeId, args);
			return WebAppUrlHelper.GetAbsoluteUrl(PageDirectory, rawUrl);
		}
		#endregion

		#region 선박 인쇄화면에 관련한 메쏘드

		/// <summary>
		/// 선박 인쇄화면을 모달로 현시한다.
		/// </summary>
		/// <param name="vesselId">선박 ID</param>
		/// <returns>처리결과</returns>
		public static bool? ShowDialog(int vesselId)
		{
			// Only one print window is kept: a loaded previous one is closed before the new one is
			// created and shown.
			if (window?.IsLoaded == true)
				window?.Close();

			window = new VesselPrintWindow(vesselId);
			return window.ShowDialog();
		}

		/// <summary>
		/// 선박 인쇄화면을 닫는다.
		/// </summary>
		public static void CloseWindow() =>
			window?.Close();
		#endregion

		#region 콤포넌트가 초기화 완료되였을때 호출되는 메쏘드
		protected override Task WindowLoadedHandler()
		{
			// The colour scheme follows the culture setting: the client culture gets Light and
			// every other culture gets Dark.
			webView.CoreWebView2.Profile.PreferredColorScheme = SysConfig.IsClientCulture
				? CoreWebView2PreferredColorScheme.Light : CoreWebView2PreferredColorScheme.Dark;

			return Task.CompletedTask;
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
			// Every request from the page goes straight to the ship handler, with no method
			// handled locally.
			var result = await vesselHandler.SubMethodsFromWeb(param);

			return result;
		}
		#endregion
	}
}
#endregion
