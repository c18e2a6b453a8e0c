/*
 * Shows the web page at /mma/dwt-option inside a modal WPF window and answers the page's API
 * calls. The Close action is handled here and sets the dialog result or closes the window. Every
 * other action goes to dwtOptionHandler.
 */
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Types;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mma;

public partial class MmaDwtOptionWindow : ApiWindowBase
{
	protected override string WindowKey => "dwtOption";

	private string BuildPageUrl()
	{
		var serverBaseUrl = WebViewApi.GetBaseUrl();
		var appPath = "/mma/dwt-option";
		var appQuery = WindowUrl;
		var queryParams = new Dictionary<string, string> { };
		// The theme is read once, when the URL is built, so the page starts in the current light
		// or dark mode.
		queryParams.Add(QueryParam.THEME_KEY, LanvaNoHost.IsDarkMode ? QueryParam.THEME_DARK : QueryParam.THEME_LIGHT);
		var pageUrl = WebViewWindowDescriptor.BuildAppUrl(serverBaseUrl, appPath, appQuery, queryParams);
		return WebViewWindowDescriptor.BuildPageUrl(WebViewWindowDescriptor.WindowTemplateUrl, pageUrl);
	}

	public static void OpenAsDialog(Window owner)
	{
		new MmaDwtOptionWindow { Owner = owner }
			.ShowDialog();
	}

	// ========================================-

	public override Task<ApiResult> InvokeApi(ApiParams param)
	{
		// Close is matched by exact equality; any other action, including an unknown one, is
		// passed to the handler.
		return param.Action == BrMmaDwtOption.Request.Close
			? Task.FromResult(CloseDwtOption(param))
			: dwtOptionHandler.Run(param);
	}

	private ApiResult CloseDwtOption(ApiParams param)
	{
		var requestObj = JsonParse<CloseDwtOptionRequestObj>(param.Body);

		// DialogResult and Close affect the window, so they run on the window's dispatcher thread.
		Dispatcher.Invoke(() =>
		{
			if (IsWindowOpen(this))
			{
				// Setting DialogResult on a window opened with ShowDialog closes it. An Action of
				// "ok" gives true; anything else, null included, gives false.
				DialogResult = requestObj.Action == "ok";
			}
			else
			{
				Close();
			}
		});

		return ApiResult.Success();
	}

	private class CloseDwtOptionRequestObj
	{
		public string Action { get; set; }
	}
}
