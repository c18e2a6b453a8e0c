/*
 * Shows a vessel print page in a web-view dialog and keeps one instance in a static field. Opening
 * a new dialog first closes a previous instance that is still loaded. The page URL fixes the mode
 * to "print" and passes the vessel id and the high-contrast state. Initialization picks a dark or
 * light color scheme from the same setting, and every script call is passed to vesselHandler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;

namespace LanvaNo.Windows.Vessel
{
    /// <summary>
    /// 船舶リスト表示設定ウィンドウ
    /// </summary>
    public partial class VesselPrintWindow : ApiWindowBase
    {
        #region アドレス生成

        /// <summary>
        /// HTML表示アドレスを取得する。
        /// </summary>
        /// <returns>URL文字列</returns>
        protected override string PageUrl => BuildPageUrl();

        /// <summary>
        /// UrlHelperで生成したHTMLの表示先アドレスを取得する
        /// </summary>
        /// <returns>URL文字列</returns>
        private string BuildPageUrl()
        {
            string baseUri = VirtualHost.BaseUrl;
            string relativePath = "vessel/template";
            string relativeUri = UrlHelper.Action(this);

            var controlParam = new Dictionary<string, string>();

            UrlHelper.SetOrRemove(controlParam, "cv", System.Windows.SystemParameters.HighContrast ? "true" : "false");
            UrlHelper.SetOrRemove(controlParam, "mode", "print");
            // A default id of 0 is sent as an empty string instead of "0".
            UrlHelper.SetOrRemove(controlParam, "vesselid", vesselId == default ? string.Empty : $"{vesselId}");

            string query = UrlHelper.Query(baseUri, relativePath, relativeUri, controlParam);
            return UrlHelper.PageUrl("WebApp", query);
        }

        #endregion

        #region static メソッド

        /// <summary>
        /// ダイヤログを表示する
        /// </summary>
        /// <returns>true : 表示ボタンを押下</returns>
        public static bool? ShowDialog(int vesselId)
        {
            // A previous instance is closed only if it is still loaded; the static field is then
            // replaced with the new window.
            bool? isLoaded = window?.IsLoaded;
            if (isLoaded == true)
            {
                window?.Close();
            }
            window = new VesselPrintWindow(vesselId);

            // Blocks until the window closes and returns its dialog result.
            return window.ShowDialog();
        }

        /// <summary>
        /// STATICに持っているインスタンスの終了処理を行う。
        /// </summary>
        public static void CloseWindow()
        {
            if(window is null)
            {
                return;
            }

            // The static field keeps the closed instance, and ShowDialog later checks its IsLoaded
            // value before closing anything.
            window.Close();
        }

        #endregion

        #region Initialize
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <returns>非同期タスク</returns>
        protected override Task InitializeAsync()
        {
            // High contrast maps to Dark and anything else to Light. No work is awaited, so a
            // completed task is returned.
            this.WebViewProfile.PreferredColorScheme = System.Windows.SystemParameters.HighContrast
                ? CoreWebView2PreferredColorScheme.Dark
                : CoreWebView2PreferredColorScheme.Light;

            return Task.CompletedTask;
        }

        #endregion

        #region Operation

        /// <summary>
        /// Jaldevo.WebApp側操作
        /// </summary>
        /// <param name="param">渡すパラメータ</param>
        /// <returns>リクエストに応じた応答</returns>
        public override async Task<ApiResult> InvokeApi(ApiParams param)
        {
            return await vesselHandler.Run(param);
        }

        #endregion
    }
}
