/*
 * Provides an API-backed window whose sign-in query string asks the version endpoint for the
 * client type and system sign. Its request handler closes the window on "closeSignInWindow" and
 * passes every other method to the base handler. A static helper opens the option manager on the
 * sign-in settings module, but only for admins.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Option;
using LanvaNo.View.Option;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows
{
    public class SignInSettingWindow : ApiWindowBase
    {
        protected override string SignInQueryString
        {
            get
            {
                Dictionary<string, string> paramsDic = new Dictionary<string, string>();

                // Only a true value selects "mb"; any other value gives "pc".
                paramsDic.Add("client", (辅助.首页.是否触控屏 == true) ? "mb" : "pc");
                paramsDic.Add("title", Config.SystemSign);

                var url = RequestHelper.GetFormatUrl(Config.ApiUrl, "api/Admin/GetAppVersion", this.ControllerName, paramsDic);

                // The formatted parameters follow the "users/version?" path as its query part.
                string urlStr = "users/version?" + url;
                return urlStr;
            }
        }

        public static void OpenAsDialog(Window owner)
        {
            // Non-admins see a message and no window is created.
            if (!Config.IsAdmin)
            {
                DXMessageBox.Show(owner, "您没有权限进行此操作");
                return;
            }

            var vm = new OptionManagerVM(Config.CurrentUser);
            vm.SelectSignInSettingModule();
            var win = new OptionManagerWindow(owner, vm);
            win.ShowDialog();
        }
        public override Task<ApiResult> HandleRequestAsync(ApiParams param)
        {
            string method = param.Data["method"];

            if (method == "closeSignInWindow")
            {
                // Invoke runs Close on the UI thread and waits for it to finish, so success is
                // reported only after the window has closed.
                Application.Current.Dispatcher.Invoke(this.Close);
                return Task.FromResult(ApiResult.sucResult);
            }

            return this.handler(param);
        }
    }
}
