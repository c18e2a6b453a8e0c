/*
 * Hosts a web-page vessel editor in a window and answers the page script's calls. The page URL
 * carries the high-contrast state and the mode, vessel id, folder id and read-only values. The
 * static entry points work in three ways: Open brings forward an edit window already open for the
 * same vessel or opens a new one, OpenWithValues opens a window seeded with initial values, and
 * OpenAsDialog shows a seeded modal dialog and returns the saved vessel. Restore, GetInitialVessel
 * and Cancel (when initial values exist) are answered here, and every other call goes to
 * vesselHandler. After a Cancel or Check call, the handler's result data is stored in Vessel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Web.Apps.Vessel;
using Newtonsoft.Json.Linq;

namespace LanvaNo.Windows.Vessel
{
    public partial class VesselEditWindow : ApiWindowBase
    {
        #region プロパティ

        public Jaldevo.Types.Vessel Vessel { get; private set; }

        public int VesselId { get; private set; }

        #endregion

        #region プロパティオーバーライド

        protected override string PageUrl
        {
            get { return BuildPageUrl(); }
        }

        #endregion

        #region private メソッド

        private string BuildPageUrl()
        {
            string baseUri = VirtualHost.BaseUrl;
            string relativePath = "vessel/edit";
            string relativeUri = UrlHelper.Action(this);

            var controlParam = new Dictionary<string, string>();

            // cv is always sent as "true" or "false", taken from the system high-contrast setting.
            UrlHelper.SetOrRemove(controlParam, "cv", System.Windows.SystemParameters.HighContrast ? "true" : "false");
            UrlHelper.SetOrRemove(controlParam, "mode", modeParam);
            UrlHelper.SetOrRemove(controlParam, "vesselid", vesselIdParam);
            UrlHelper.SetOrRemove(controlParam, "folderid", folderIdParam);
            // When the window is not read-only, the value is an empty string rather than "false".
            UrlHelper.SetOrRemove(controlParam, "readonly", readOnlyParam ? "true" : String.Empty);

            string query = UrlHelper.Query(baseUri, relativePath, relativeUri, controlParam);
            return UrlHelper.PageUrl("WebApp", query);
        }

        #endregion

        #region static メソッド

        static public void Open(int vesselId, int? folderId, bool readOnly = false, Window owner = null)
        {
            // A window found for the same vessel is activated and focused instead of a second
            // window being opened.
            var window = FindOpenedEditWindow(vesselId);
            if (window is not null)
            {
                window.Activate();
                window.Focus();
            }
            else
            {
                new VesselEditWindow(vesselId, folderId, readOnly, owner).Show();
            }
        }

        /// <summary>
        /// Vesselの初期値を用いて、Vesselの編集ウィンドウを開きます。
        /// </summary>
        /// <param name="initVessel">初期値</param>
        /// <param name="owner">親ウィンドウ</param>
        static public void OpenWithValues(Jaldevo.Types.Vessel initVessel, Window owner = null)
        {
            new VesselEditWindow(initVessel, owner).Show();
        }

        private static VesselEditWindow FindOpenedEditWindow(int vesselId)
        {
            // Id 0 never matches an open window, so requests with id 0 always open a new window.
            if (vesselId == 0)
            {
                return null;
            }

            // 開いているウィンドウの中から、指定した船舶Idと、モードが変更の船舶編集ウィンドウを探す。
            return Application.Current.Windows.OfType<VesselEditWindow>()
                .FirstOrDefault(x => x.VesselId == vesselId && x.initVessel is null && x.IsEditMode());
        }

        /// <summary>
        /// Vesselの初期値を用いて、Vesselの編集ダイアログを開きます。
        /// </summary>
        /// <param name="initVessel">初期値</param>
        /// <param name="owner">親ウィンドウ</param>
        /// <returns>保存されたVessel</returns>
        static public Jaldevo.Types.Vessel OpenAsDialog(Jaldevo.Types.Vessel initVessel, Window owner = null)
        {
            var window = new VesselEditWindow(initVessel, owner);
            // ShowDialog returns bool?, and only true yields Vessel; false or null gives null.
            if (window.ShowDialog() == true)
            {
                return window.Vessel;
            }

            return null;
        }

        private void Initialize(Window owner)
        {
            // Without an owner, the application's main window becomes the owner.
            this.Owner = owner ?? Application.Current.MainWindow;
        }

        #endregion

        #region JavaScript -> .NET

        public override async Task<ApiResult> InvokeApi(ApiParams param)
        {
            ApiResult result;

            string apiMethod = param.Data.Value<string>("target");

            // Restore calls go to EditVessel, which acts only on close requests.
            if (apiMethod == "VesselEditor.Restore")
            {
                result = EditVessel(param);
            }
            else if (apiMethod == "VesselEditor.GetInitialVessel")
            {
                result = GetInitialVessel();
            }
            else if (apiMethod == "VesselEditor.Cancel" && initVessel != null)
            {
                result = GetInitialVessel();
            }
            else
            {
                var invokeResult = await vesselHandler.Run(param);
                SetVesselIfSaved(apiMethod, invokeResult);

                result = invokeResult;
            }

            return result;
        }

        private ApiResult EditVessel(ApiParams param)
        {
            EditRequestObj editRequest = RequestBinder.Bind<EditRequestObj>(param.Data);

            // Only the action "close" has an effect; any other action just returns success.
            if (editRequest.Action == "close")
            {
                // The close is queued on the dispatcher rather than run inline, so this call still
                // returns success.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsModal)
                    {
                        // In a modal window, setting DialogResult closes it. A result of "ok"
                        // gives true and anything else gives false, which OpenAsDialog turns into
                        // null.
                        DialogResult = editRequest.Result == "ok";
                    }
                    else
                    {
                        Close();
                    }
                }));
            }

            return ApiResult.Success();
        }
        #endregion

        #region .NET -> JavaScript

        private ApiResult GetInitialVessel()
        {
            // With no initial values, a new empty Vessel is returned.
            return ApiResult.Success(initVessel ?? new Jaldevo.Types.Vessel());
        }

        private void SetVesselIfSaved(string apiMethod, ApiResult result)
        {
            // For Cancel and Check, the handler's result data is cast to Vessel and assigned to
            // Vessel through the dispatcher.
            if (apiMethod == "VesselEditor.Cancel" || apiMethod == "VesselEditor.Check")
            {
                Jaldevo.Types.Vessel savedVessel = (Jaldevo.Types.Vessel)result.Data;
                Dispatcher.BeginInvoke(new Action(() => Vessel = savedVessel));
            }
        }

        #endregion
    }
}
