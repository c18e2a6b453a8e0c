/*
 * Shows a full AIS map page as a modal dialog. The page URL carries only the intranet or internet
 * mode. The page gets its filter by sending the LoadAisFullMapFilter command, which returns the
 * stored filter, and every other command goes to mmaHandler.
 */
using Jaldevo.App.Web;
using LanvaNo.Context;
using LanvaNo.Windows;
using LanvaNo.Web.Apps.Mma;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Jaldevo.App.Windows;

using localctx = LanvaNo.Context.LanvaNoContext;

namespace LanvaNo.Windows.Mma
{
    /// <summary>
    /// MmaAisFullMapWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MmaAisFullMapWindow : JaldevoAppWindow
    {
        protected override string PageUrl => BuildPageUrl();

        private string BuildPageUrl()
        {
            var repo = localctx.Instance.Repository;

            var appName = "maritime-net";
            var appId = appid;
            var queryParams = new Dictionary<string, string>();
            queryParams["mode"] = ServerConfig.IsIntranet ? "intranet" : "internet";

            var url = repo.BuildUrlString(appName, appId, queryParams);
            return url.TrimSafety("#/ais-full-map");
        }

        /// <summary>
        /// Construction and ShowDialog are queued through App.DispatchAsync, so this returns before
        /// the dialog opens.
        /// </summary>
        internal static void OpenAsDialog(WindowPosition windowPosition, MmaAisFilterObj filter)
        {
            App.DispatchAsync(() => new MmaAisFullMapWindow().ShowDialog(windowPosition, filter));
        }

        private void MmaAisFullMapWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each size change calls ActivateWindow again, including resizes and maximizing.
            this.ActivateWindow();
        }

        public override Task<ApiResult> HandleApiRequest(ApiParams param)
        {
            var command = param.GetValue("command");
            if (command == MmaCommand.LoadAisFullMapFilter)
                return Task.FromResult(LoadAisFullMapFilter());

            return mmaHandler(param);
        }

        private ApiResult LoadAisFullMapFilter()
        {
            return ApiResult.Okay(filter);
        }
    }
}
