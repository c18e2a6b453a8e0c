/*
 * Hosts signature creation in an API-backed window and turns web requests into dialog outcomes.
 * "applySignature" goes to the base handler and, on success, closes the dialog with true.
 * "canclose" closes it with false, and other methods go to the base handler. After the dialog
 * returns, callers read SelectedSignatureId.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Signature;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows
{
    /// <summary>
    /// 制作印章
    /// </summary>
    public partial class SignatureWindow : ApiWindowBase
    {
        /// <summary>
        /// 获取制作完的印章Id
        /// </summary>
        public int? SelectedSignatureId
        {
            // This is null whenever the view model holds no id, for example after the dialog was
            // cancelled without a selection.
            get { return this.viewModel.SelectedSignatureId; }
        }

        protected override string ExtraQueryString
        {
            get
            {
                Dictionary<string, string> paramsDic = new Dictionary<string, string>();

                paramsDic.Add("title", Config.SystemSign);
                // Only a true value selects "mb"; any other value gives "pc".
                paramsDic.Add("client", (辅助.首页.是否触控屏 == true) ? "mb" : "pc");

                var url = RequestHelper.GetFormatUrl(Config.ApiUrl, "api/Admin/GetAppVersion", this.ControllerName, paramsDic);

                string urlStr = "users/version?" + url;
                return urlStr;
            }
        }

        public override Task<ApiResult> HandleRequestAsync(ApiParams param)
        {
            string method = param.Data["method"];
            // Method names are matched exactly and case-sensitively, so any other spelling falls
            // through to the base handler.
            if (method == "applySignature")
                return this.ApplySignature(param);
            else if (method == "canclose")
                return Task.FromResult(this.CloseSignature());

            return this.handler(param);
        }

        private async Task<ApiResult> ApplySignature(ApiParams param)
        {
            var ret = await this.handler(param);
            // Setting DialogResult must run on the UI thread and closes the modal window, so the
            // caller sees true only after a successful apply; a failed one leaves the window open.
            if (ret.Result)
                Application.Current.Dispatcher.Invoke(() => this.DialogResult = true);
            return ret;
        }


        private ApiResult CloseSignature()
        {
            // A false DialogResult closes the modal window, and ShowDialog returns false to the
            // caller, while the web side still receives success.
            Application.Current.Dispatcher.Invoke(() => this.DialogResult = false);
            return ApiResult.sucResult;
        }
    }
}
