/*
 * Shows an AIS vessel card for one tonnage item in a web-page window and answers the page's API
 * calls. InvokeApi sends named actions to local handlers and passes any other action to
 * mmaHandler.Run. Search results are kept in searchedVessels by Id, and the two open actions look
 * a vessel up there, so a vessel can only be opened after a search has returned it. Each open
 * action runs on the UI thread, checks the installed program's build, writes an rdml file under
 * application data and hands that file to the program.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Reports;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.Types;

namespace LanvaNo.Windows.Mma
{
    public partial class MmaAisVesselWindow : ApiWindowBase
    {
        private MmaManagerVM ViewModel => (MmaManagerVM)DataContext;

        protected override string WindowKey => "mma.aisvessel";

        private string BuildPageUrl()
        {
            var defaultData = tonnageItem.ToDictionary();
            // The page is told it was opened from "area" while the channel is connected, and from
            // "list" otherwise.
            defaultData.Add("from", ViewModel.ChannelInfo.IsConnected ? "area" : "list");
            var url = WebViewWindowDescriptor.BuildAppUrl(WebViewApi.GetBaseUrl(), PageName, WindowUrl, defaultData);
            return WebViewWindowDescriptor.BuildPageUrl(WebViewWindowDescriptor.WindowTemplateUrl, url);
        }

        internal static void OpenAsDialog(WindowPosition windowPosition, TonnageItem tonnageItem)
        {
            // The returned task is discarded, so this call returns without waiting for the dialog
            // to close.
            _ = new MmaAisVesselWindow(windowPosition, tonnageItem).OpenAsDialog();
        }

        private void MmaAisVesselWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window is centered again on every size change, so it stays centered as its
            // content resizes it.
            Center();
        }

        public override Task<ApiResult> InvokeApi(ApiParams param)
        {
            var action = param.Action;

            // Action names must match exactly, and anything not listed falls through to
            // mmaHandler.Run.
            if (action == "MmaAisVesselWindow.LoadAisVesselCard")
            {
                return Task.FromResult(LoadAisVesselCard());
            }

            if (action == "MmaAisVesselWindow.LoadAisVesselNames")
            {
                return LoadAisVesselNames();
            }

            if (action == "MmaAisVesselWindow.SearchAisVesselsByName")
            {
                return SearchAisVesselsByName(param);
            }

            if (action == "MmaAisVesselWindow.OpenVesselInDistance")
            {
                return Task.FromResult(OpenVesselInDistance(param));
            }

            if (action == "MmaAisVesselWindow.OpenVesselInMonitor")
            {
                return Task.FromResult(OpenVesselInMonitor(param));
            }

            return mmaHandler.Run(param);
        }

        private ApiResult LoadAisVesselCard()
        {
            var cardObj = new AisVesselCardObj();
            cardObj.VesselName = tonnageItem.VesselName;
            // The "n3" format always gives three decimals, so 12345.6 becomes "12,345.600" in a
            // culture that groups with commas; a null Built or OpenDateStart leaves that field
            // null.
            cardObj.Dwt = tonnageItem.Dwt.ToString("n3");
            cardObj.Built = tonnageItem.Built?.ToString();
            cardObj.OpenDate = tonnageItem.OpenDateStart?.ToString("yyyy-MM-dd");
            cardObj.OpenArea = tonnageItem.OpenArea.Select(AreaItemObj.From).ToList();

            return cardObj.ToResult();
        }

        /// <summary>
        /// When web connections are not allowed, an empty list is returned without making any
        /// request.
        /// </summary>
        private Task<ApiResult> LoadAisVesselNames() => WebConnectionNotAllowedMessage.IsNotAllowed()
                ? Task.FromResult(new List<string>().ToResult())
                : GetTonnageVesselNames(tonnageItem).ToCardResult();

        private Task<ApiResult> SearchAisVesselsByName(ApiParams param)
        {
            var request = param.To<AisVesselSearchRequestObj>();
            return mmaHandler.SearchTonnageVessels(request.VesselName).ToCardResult(list =>
            {
                foreach (var searched in list)
                {
                    // TryAdd keeps the first vessel stored under a duplicate Id, and entries from
                    // earlier searches stay in the cache.
                    searchedVessels.TryAdd(searched.Id, searched);
                }

                return list.Select(x => MmaAisVesselObj.From(x, false, null));
            });
        }

        private ApiResult OpenVesselInDistance(ApiParams param)
        {
            var aisVessel = FindRequestedVessel(param);
            // The work is queued on the UI thread and an empty result is returned at once, so the
            // page gets success even when no program is found.
            App.Dispatch(() =>
            {
                var programInfo = CheckProgramInfo(programHandler.FindPrograms(), Message.Helper.Constants.JaldevoV2Name, 23102004);
                if (programInfo != null)
                {
                    var exportPath = BuildExportFilePath("JaldevoOpenVessel", "rdml");
                    // Unlike the monitor action, this file also carries the tonnage item's
                    // open-area report data.
                    OpenListReport.MakeOpenVesselRdmlFile(exportPath, aisVessel, MmaCardHandler.OpenAreaReportData(tonnageItem));
                    _ = Processes.FindByFile(programInfo, exportPath, false);
                }
            });
            return new object().ToResult();
        }

        private ApiResult OpenVesselInMonitor(ApiParams param)
        {
            var aisVessel = FindRequestedVessel(param);
            App.Dispatch(() =>
            {
                var programInfo = CheckProgramInfo(programHandler.FindPrograms(), Message.Helper.Constants.JaldevoV3Name, 23111002);
                if (programInfo != null)
                {
                    var rdmlData = new RdmlData();
                    rdmlData.AddAisVessel(aisVessel);
                    var exportPath = BuildExportFilePath("JaldevoOpenVessel", "rdml");
                    rdmlData.MakeFile(exportPath, false);
                    _ = Processes.FindByFile(programInfo, exportPath, false);
                }
            });
            return new object().ToResult();
        }

        private AisVessel FindRequestedVessel(ApiParams param)
        {
            var request = param.To<AisVesselRequestObj>();
            var searched = searchedVessels;
            // A missing VesselId becomes 0, and an Id not found in the cache yields the default
            // value.
            return searched.GetValueOrDefault(request.VesselId.GetValueOrDefault());
        }

        /// <summary>
        /// Returns null when the program is missing or its BuildNumber is below minimumBuildNumber.
        /// The download site opens without asking when nothing is installed, but for an old build
        /// it opens only if the user answers Yes.
        /// </summary>
        private ProgramInfo CheckProgramInfo(ProgramInfo programInfo, string productName, int minimumBuildNumber)
        {
            if (programInfo is null)
            {
                Message.Views.CustomMessageBox.Show(this, $"{productName}이 설치되어있지 않아 부가기능을 실행할수 없습니다.");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Message.Helper.Constants.DownloadSiteUrl) { UseShellExecute = true });
            }
            else if (programInfo.BuildNumber < minimumBuildNumber)
            {
                if (Message.Views.CustomMessageBox.Show(this, $"{productName}이 {programInfo.ProgramVersion}로 설치되어있어 부가기능 실행시 오류가 날수 있습니다.\n최신버전으로 업그레이드 하시겠습니까?") == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Message.Helper.Constants.DownloadSiteUrl) { UseShellExecute = true });
                }

                programInfo = null;
            }
            return programInfo;
        }

        private static string BuildExportFilePath(string directoryName, string extension)
        {
            var dir = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\{directoryName}";
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            // The file name has minute precision, so two exports in the same minute get the same
            // path.
            return $"{dir}\\{DateTimeOffset.Now.ToString("yyyyMMddHHmm")}.{extension}";
        }

        /// <summary>
        /// Data object turned into the page's card result by LoadAisVesselCard.
        /// </summary>
        private class AisVesselCardObj
        {
            public string VesselName { get; set; }
            public string Dwt { get; set; }
            public string Built { get; set; }
            public string OpenDate { get; set; }
            public List<AreaItemObj> OpenArea { get; set; }
        }

        private class AisVesselSearchRequestObj
        {
            public string VesselName { get; set; }
        }

        private class AisVesselRequestObj
        {
            public long? VesselId { get; set; }
        }
    }
}
