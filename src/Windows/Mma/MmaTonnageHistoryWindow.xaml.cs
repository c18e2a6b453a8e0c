/*
 * Shows the tonnage history page in a modal window. The vessel name, DWT and build year of an
 * optional TonnageItem are passed as query parameters. The window state is saved on each resize,
 * and every API call from the page goes to mmaHandler.
 */
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card.Tonnage;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mma;

public partial class MmaTonnageHistoryWindow : ApiWindowBase
{
	protected override string WindowKey => "tonnageHistory";

	private string BuildPageUrl()
	{
		var queryParams = new Dictionary<string, string> { };
		queryParams.Add(QueryParam.THEME_KEY, LanvaNoHost.IsDarkMode ? QueryParam.THEME_DARK : QueryParam.THEME_LIGHT);

		// With no item, the page gets only the theme parameter.
		if (tonnageItem != null)
		{
			queryParams.Add("vesselName", tonnageItem.VesselName);
			queryParams.Add("dwt", tonnageItem.Dwt.ToString());

			// Built is nullable. A missing year is sent as an empty string, so the key is still
			// present, for example built= with no value.
			var built = tonnageItem.Built?.ToString() ?? string.Empty;
			queryParams.Add("built", built);
		}

		var url = WebViewWindowDescriptor.BuildAppUrl(
			WebViewApi.GetBaseUrl(),
			"/mma/tonnage-history",
			WindowUrl,
			queryParams
		);
		return WebViewWindowDescriptor.BuildPageUrl(WebViewWindowDescriptor.WindowTemplateUrl, url);
	}

	public static void OpenAsDialog(WindowPosition windowPosition, TonnageItem tonnageItem = null)
	{
		new MmaTonnageHistoryWindow()
		{
			// Both fields are set in the initializer, so they are in place before ShowDialog runs.
			windowPosition = windowPosition,
			tonnageItem = tonnageItem,
		}.ShowDialog();
	}

	private void MmaTonnageHistoryWindow_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		// Fires on every size change, so a drag-resize saves many times.
		SaveWindowState();
	}

	// ========================================-

	public override Task<ApiResult> InvokeApi(ApiParams param)
	{
		return mmaHandler.Run(param);
	}
}
