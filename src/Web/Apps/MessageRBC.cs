/*
 * Turns a hot-app request into a launch of an external app and then serves that app's API calls. A
 * JObject is converted to request data, and its "url" parameter must carry an http or https
 * scheme. Each accepted request gets a new instance, which is registered with MessageRBCManager
 * before the process starts, and the instance's id and optional token are sent to the app in the
 * URL. Later posts reach PostAsync, which handles two commands itself and forwards the rest to
 * messageApi. Each instance keeps its request data so that theme, origin and port can be read
 * later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jaldevo.App.Data.Extensions;
using LanvaNo.Web.Apps.Helpers;
using Jaldevo.App;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.App.Data;
using LanvaNo.Windows.Mma;

namespace LanvaNo.Web.Apps;

    public partial class MessageRBC : IMessageWebApp, IApiHandler
    {
        /// <summary>
        /// Resolved again on every access, so it reflects whichever message view model is current
        /// at call time.
        /// </summary>
        private MmaManagerVM CurrentMmaManager => Program.CurrentMessageVmAndView.MessageVM.MmaVm;          

        public string Id => id;

        private MessageRBC(RequestEntryPointData reqDat)
        {
            // A fresh GUID per instance; MakeApiCall sends it to the launched app as the response
            // id.
            id = Globals.CreateGuid().ToString();
            messageApi = new MessageApi();
            requestData = reqDat;
        }

        static MessageRBC()
        {
            appUrlRegex = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.-]*:");
        }

        public static void HandleHotAppRequest(JObject jd)
        {
            RequestEntryPointData reqDat = TryConvertToRequestEntryPointData(jd);

            if (reqDat != null)
            {
                MakeApiCall(reqDat);
            }
        }

        private static RequestEntryPointData TryConvertToRequestEntryPointData(JObject jd)
        {
            try
            {
                // Only JsonException is caught here; any other failure propagates to
                // HandleHotAppRequest's caller.
                var reqDat = jd.ToObject<RequestEntryPointData>();
                return reqDat;
            }
            catch (JsonException ex)
            {
                HopexDebug.LogMessage("TryConvertToRequestEntryPointData: " + ex, nameof(HopexDebug.Categories.MessageWebApp), nameof(HopexDebug.CategoryLevels.Warn));
            }
            return null;
        }

        private static void MakeApiCall(RequestEntryPointData reqDat)
        {
            string appUrl = reqDat.GetParameter("url");

            if (IsValidAppUrl(appUrl) == false)
            {
                HopexDebug.LogMessage("Invalid app url: " + appUrl, nameof(HopexDebug.Categories.MessageWebApp), nameof(HopexDebug.CategoryLevels.Warn));
                return;
            }

            // The instance is registered with the manager before the external process is started.
            var messageRbc = new MessageRBC(reqDat);
            MessageRBCManager.Instance.Add(messageRbc);

            // With token "abc", parameters is {"token":"abc"}; without a token it is null.
            var respDat = new ResponseEntryPointData
            {
                api = "mma",
                id = messageRbc.Id,
                parameters = GetParameters()
            };

            HopexDebug.LogInfo("Opening app " + appUrl + " for request " + respDat.id, nameof(HopexDebug.Categories.MessageWebApp), nameof(HopexDebug.CategoryLevels.Warn));

            // The URL-encoded JSON is appended to the app URL with no separator. Disposing the
            // Process only releases the handle, and Start may return null.
            Process process = ProcessHelper.Start(appUrl + UrlEncoding.Encode(respDat.ToJsonString(false, null), false, null), "", true);
            if (process != null)
            {
                process.Dispose();
            }

            Dictionary<string, string> GetParameters()
            {
                string token = reqDat.GetParameter("token");
                if (token == null)
                {
                    return null;
                }

                var parameters = new Dictionary<string, string>();
                parameters.Add("token", token);
                return parameters;
            }
        }

        private string GetRazorStartResponse()
        {
            string theme = requestData.GetParameter("theme");
            RazorRenderer renderer = RazorRenderer.Instance;
            string templateName = "MmaStart";
            string rbcId = Id;
            var parameters = new Dictionary<string, string>();
            // A missing or empty theme falls back to "light".
            parameters.Add("theme", string.IsNullOrEmpty(theme) ? "light" : theme);
            parameters.Add("secure", IsSecureOrigin() ? "true" : "false");
            string html = renderer.Render(templateName, rbcId, parameters);

            return "<!DOCTYPE html>" + html;
        }

        private static bool IsValidAppUrl(string url)
        {
            if (url == null)
            {
                return false;
            }

            if (appUrlRegex.IsMatch(url) == false)
            {
                return false;
            }

            string scheme = GetScheme(url);
            if (scheme == "https")
            {
                return true;
            }

            return scheme == "http";
        }

        private bool IsSecureOrigin()
        {
            string origin = requestData.GetParameter("origin");
            // Only an origin whose scheme is exactly "https" counts as secure; a missing origin is
            // not secure.
            return origin != null && GetScheme(origin) == "https";
        }

        private static bool IsScheme(string scheme, string url)
        {
            // Unlike IsValidAppUrl and IsSecureOrigin, this comparison ignores case.
            return string.Equals(scheme, GetScheme(url), StringComparison.OrdinalIgnoreCase);
        }

        private static string GetScheme(string url)
        {
            // An origin without a scheme (no ':') has none.
            int index = url.IndexOf(":", StringComparison.Ordinal);
            return index < 0 ? "" : url.Substring(0, index);
        }

        public Task<ApiResult> PostAsync(ApiParams postData)
        {
            // Commands are matched against this fragment text including its '#', ignoring case.
            string command = postData.url.SubstringFrom("#");

            if (command.NoCaseEquals("#McUpdateCompleteCardOption"))
            {
                // Invoke runs the delegate on the UI thread at Render priority and returns its
                // Task, so the method reaches view-model state from the dispatcher thread.
                return Application.Current.Dispatcher.Invoke(() => UpdateCompleteCardOptionAsync(), DispatcherPriority.Render);
            }

            if (command.NoCaseEquals("#IsAppInstalled"))
            {
                // A synchronous check, wrapped in a completed task.
                return Task.FromResult(ApiResult.Success(new MamdProgram(IsSecureOrigin()).IsInstalled));
            }

            return messageApi.PostAsync(postData);
        }

        private async Task<ApiResult> UpdateCompleteCardOptionAsync()
        {
            messageApi.KeepAlive();

            var respMmaResponse = new MmaCardSelectionStatusObj();
            respMmaResponse.SetStatus(CurrentMmaManager.GetCurrentComputerId());

            // The device name is looked up only when the status object has none.
            if (respMmaResponse.HasDeviceName == false)
            {
                var computerName = await GetComputerNameAsync();
                respMmaResponse.SetDeviceName(computerName);
            }

            return respMmaResponse.ToApiResult();
        }

        private static async Task<string> GetComputerNameAsync()
        {
            try
            {
                return await MmaDeviceInfo.Current.GetDeviceNameAsync(Array.Empty<string>());
            }
            catch (Exception ex)
            {
                // Any failure of the async lookup is logged and answered with the synchronous
                // lookup instead.
                HopexDebug.LogException(ex, nameof(HopexDebug.Categories.MessageWebApp), nameof(HopexDebug.CategoryLevels.Warn));
                return MmaDeviceInfo.Current.GetDeviceName(Array.Empty<string>());
            }
        }

        private async Task<ApiResult> CompleteCardSelectionAsync(ApiParams postData)
        {
            messageApi.KeepAlive();

            var completeCardObj = JsonConvert.DeserializeObject<MmaCompleteCardSelectionRequestObj>(postData.postBodyData);
            // The card is selected before the program is validated, so a validation failure still
            // leaves it selected.
            CurrentMmaManager.SelectCard(completeCardObj.SelectedCardId, Id);

            var mamdProgram = new MamdProgram(IsSecureOrigin());
            // Throws InvalidOperationException, which faults the returned task.
            ValidateMamdProgram(mamdProgram);

            MmaManagerVM mmaManager = CurrentMmaManager;
            string deviceName = completeCardObj.DeviceName;
            int? port = completeCardObj.Port;
            // A null port is passed on as 0.
            MamdData mamdData = await mmaManager.PostRequestAndReceiveResponseAsync(deviceName, port.GetValueOrDefault(), completeCardObj.SelectedCardId);

            mamdProgram.SetData(mamdData);

            return ApiResult.OK;
        }

        private int? GetPort()
        {
            // Invariant culture with NumberStyles.Integer: "8080" gives 8080, and " -5 " is
            // accepted. A missing value or "80a" gives null.
            if (int.TryParse(requestData.GetParameter("port"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int port))
            {
                return port;
            }

            return null;
        }

        private static void ValidateMamdProgram(MamdProgram mamdProgram)
        {
            // Installation is checked before version support, so the message names the first
            // failed condition.
            if (mamdProgram.IsInstalled == false)
            {
                throw new InvalidOperationException(string.Format("Program {0} is not installed.", mamdProgram.ProductName));
            }

            if (mamdProgram.IsVersionSupported == false)
            {
                throw new InvalidOperationException(string.Format("Program {0} has an unsupported version.", mamdProgram.ProductName));
            }
        }
    }
