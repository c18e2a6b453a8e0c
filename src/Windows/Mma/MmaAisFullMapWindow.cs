/*
 * Hosts the full-screen AIS map page in a dialog. Its URL carries only the local or remote host
 * flag. The page can ask for the filter stored with the window, and all other page commands go to
 * the MMA handler. Size changes are pushed to the page so the map can follow the window.
 */
namespace LanvaNo.Windows.Mma
{
	using Jaldevo.App.Web;
	using Jaldevo.App.Windows;
	using LanvaNo.Constants;
	using LanvaNo.Web.Apps.Mma;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.Windows;

	public partial class MmaAisFullMapWindow : ApiWindowBase
	{
		#region Protected

		#region IMessageHost

		protected override string PageUrl => BuildPageUrl();

		#endregion // IMessageHost

		#endregion // Protected

		#region Methods

		#region Privates

		private string BuildPageUrl()
		{
			var host = WebUrlOption.Instance;
			var appName = AisNodePackages.AisFullMap.Host;
			var appKey = MessageHandler.BuildAppKeyString(this);
			var query = new Dictionary<string, string>();
			query.Add(WebUrlOption.UrlParams.Host, AppStateHandler.ConnectState.IsLocalConnected() ? WebUrlOption.UrlParams.Local : WebUrlOption.UrlParams.Remote);

			return PageUrlBuilder.Build(host, appName, appKey, query);
		}

		/// <summary>
		/// Creates the window with the given position and filter and passes it to the base dialog
		/// opener.
		/// </summary>
		internal static void OpenAsDialog(WindowPosition windowPosition, MmaAisFilterObj filter)
		{
			OpenAsDialog(new MmaAisFullMapWindow(windowPosition, filter));
		}

		#endregion // Privates

		#region Events

		private void MmaAisFullMapWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The task is discarded, so the resize handler does not wait for the page and does not
			// observe any failure of the post.
			_ = this.PostMapSizeChangedMessageToPageAsync();
		}

		#endregion // Events

		#endregion // Methods

		#region IMessageHost

		public override Task<ApiResult> InvokeApi(ApiParams param)
		{
			// Only the filter request is answered here; every other command is forwarded
			// unchanged.
			if (param.Command() != Command.LoadAisFullMapFilter)
				return mmaHandler(param);

			return Task.FromResult(LoadAisFullMapFilter());
		}

		private ApiResult LoadAisFullMapFilter()
		{
			// Returns the filter object stored on this window as the success payload.
			return ApiResult.Success(filter);
		}

		#endregion
	}
}
