/*
 * Hosts the area concept web page in a dialog and answers its API calls. The page URL carries role
 * and selection-mode flags. A select action stores the chosen area and closes the dialog with a
 * true result, and every other action goes to areaHandler.
 */
using DevExpress.Xpf.Grid;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using LanvaNo.Types.Area;
using LanvaNo.Utility;
using LanvaNo.Web.Apps.Area;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Mma {
    /// <summary>
    /// 区域管理设置界面
    /// </summary>
    public partial class AreaManagerWindow : ApiWindowBase {

        /// <summary>
        /// Set only by SelectArea, just before DialogResult becomes true, so callers read it after
        /// a true dialog result.
        /// </summary>
        public AreaItem SelectedAreaItem {
            get;
            private set;
        }

        protected override string PageUrl => BuildPageUrl();

        private string BuildPageUrl() {
            var root = App.AppSite;
            var pageFunction = UrlNames.AREA;
            var tabName = UrlNames.MARK_CONCEPT;
            var query = new Dictionary<string, string>();
            // The admin role sends VAL_V1; every other role sends VAL_V0.
            query.Add(UrlNames.EXP_ACCOUNT, App.Role == "admin" ? UrlNames.VAL_V1 : UrlNames.VAL_V0);
            // MODE is always added, with an empty value outside selection mode.
            query.Add(UrlNames.MODE, areaSelectionMode ? UrlNames.MARK_MODE_JOIN : "");
            var url = SiteUrlBuilder.BuildFunctionUrl(root, pageFunction, tabName, query);
            return SiteUrlBuilder.CombineExternalHashUrl(App.FolderAreaConceptManage, url);
        }

        public override async Task<ApiResult> InvokeApi(ApiParams param) {
            switch (param.Action) {
                case AreaConcept.SELECT:
                    return SelectArea(param);

                default:
                    // Any action other than SELECT is passed to areaHandler, and its result is
                    // returned unchanged.
                    return await areaHandler.Run(param);
            }
        }

        private ApiResult SelectArea(ApiParams param) {
            AreaItemObj obj = param.To<AreaItemObj>();
            AreaItem areaItem = obj.ToAreaItem();
            // Both assignments run on the window's thread through the Dispatcher. The item is
            // stored before DialogResult is set, because setting DialogResult closes a modal
            // dialog.
            Dispatcher.Invoke(() => {
                SelectedAreaItem = areaItem;
                DialogResult = true;
            });
            return ApiResult.Success();
        }
    }
}
