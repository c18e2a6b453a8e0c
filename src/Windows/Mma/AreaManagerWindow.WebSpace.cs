/*
 * Hosts the area-management web page in a window and answers calls that the page makes back into
 * the app. The page address carries the area view type and whether the window is picking an area.
 * A "SelectArea" call from the page stores the chosen area and closes the dialog with a true
 * result. Every other call goes on to areaHandler.
 */
using Jaldevo.App.Log;
using Jaldevo.App.Web;
using LanvaNo.Controls.Scheduler;
using LanvaNo.Controls.Scheduler.Management;
using LanvaNo.Types.Area;
using LanvaNo.Types.Folder;
using LanvaNo.Types.User;
using LanvaNo.Web.Apps;
using Jaldevo.App;
using Jaldevo.Seal;
using LanvaNo.Notice;
using LanvaNo.Types.Mail;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Mail;
using LanvaNo.Web.Apps.Message;
using LanvaNo.Web.Apps.User;
using LanvaNo.Windows.Mms.UiMessage;
using Jaldevo.Windows;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.Controls.Mail;
using LanvaNo.Controls.TaskManagement;
using LanvaNo.Core;
using LanvaNo.Controls.Contact;
using LanvaNo.Controls.DropDown;
using LanvaNo.Windows.Mms;
using LanvaNo.Controls;
using DevExpress.Mvvm.UI.Interactivity;
using LanvaNo.Controls.Message.New;

namespace LanvaNo.Windows.Mma
{
    public class AreaManagerWindow : WebSpaceWindow
    {
        protected override string AppName => AreaHandler.APP_AREA_MANAGEMENT;

        /// <summary>
        /// Set only by SelectArea, so callers should read it only after the dialog returns true.
        /// </summary>
        public AreaItem SelectedAreaItem { get; private set; }

        private string BuildPageUrl()
        {
            var areaModule = MessageAppModuleRouter.GetMmaModule<AreaModule>();
            // Falls back to "View_Area" when the module is missing or its route is null.
            var route = areaModule?.Route ?? "View_Area";
            var area = DefaultConfigManager.Instance.GetArea();
            var queryDictionary = new Dictionary<string, string>
            {
                { "viewArea", (area.AreaType != AreaType.AreaMessage) ? "mixmanage": "message" },
                { "mode", areaSelectionMode ? "selectionmode" : string.Empty }
            };

            var urlPath = WebPageManager.BuildUrl(WebPageAppConst.LOGIN_TYPE_MMA, route, queryDictionary);
            return WebPageManager.BuildWebPageUri(WebPageAppConst.EXTERNAL_VUE_MMA_STATIC, urlPath);
        }

        public override async Task<ApiResult> JSHandler(ApiParams param)
        {
            // Only SelectArea is handled here, because it must close this window.
            if(param.body["actionName"] == "SelectArea")
            {
                return SelectArea(param);
            }

            var result = await areaHandler.JSHandler(param);
            return result;
        }

        private ApiResult SelectArea(ApiParams param)
        {
            var request = new AreaItemObj().FromJObject<AreaItemObj>(param.ToJObject());
            var areaItem = request.ToAreaItem();

            // The property is set before DialogResult, so it is ready when a modal ShowDialog
            // caller resumes. Setting DialogResult also closes the window.
            Dispatcher.Invoke(() =>
            {
                SelectedAreaItem = areaItem;
                DialogResult = true;
            });

            return ApiResult.Success();
        }
    }
}
