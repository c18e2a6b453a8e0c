/*
 * Backs a modal window that shows one tonnage item's vessel card and lets the page search AIS
 * vessels and pass a chosen one to external programs. Page requests arrive at HandleRequestAsync,
 * which routes them by action type to the card loader, the name-list loader, the search or the two
 * launchers, and sends every other action to the shared card API handler. Search results are
 * cached in searchedVessels by vessel id. Both launch actions read only from that cache, so a
 * vessel must come back from an earlier search before it can be opened. Each launch runs on the UI
 * thread, checks that the external program is installed and recent enough, and then starts it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Data;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using Jaldevo.Data;
using LanvaNo.Data.Mma;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Area;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Window;
using Jaldevo.Types;
using Newtonsoft.Json.Linq;

namespace LanvaNo.Windows.Mma
{
    /// <summary>
    /// MmaAisVesselWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MmaAisVesselWindow : BaseJaldevoWindow
    {
        MmaManagerVM ViewModel => DataContext as MmaManagerVM;
        protected override string GetRequestType
        {
            get => HandlerConst.MMA_AIS_VESSEL_CONTROL;
        }

        /// <summary>
        /// Builds a POST request for the card page. The section type is oversea when Item is set
        /// and domestic when it is null, so the page variant follows whether an item was given.
        /// </summary>
        string BuildPageUrl()
        {
            string method = RequestMethod.POST.ToString();
            string source = HandlerConst.MMA_AIS_VESSEL_CONTROL;
            string action = nameof(ActionType.PAGE_MMA_AIS_VESSEL_CARD);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(HandlerConst.SECTION_TYPE, Item != null ? HandlerConst.SECTION_TONNAGE_OVERSEA : HandlerConst.SECTION_TONNAGE_DOMESTIC);
            return JaldevoUtil. BuildRequestApi(method, source, action, parameters);
        }

        internal static void OpenAsDialog(WindowPosition windowPosition, TonnageItem tonnageItem)
        {
            new MmaAisVesselWindow(windowPosition, tonnageItem).ShowDialog();
        }

        private void MmaAisVesselWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowActive = false;
        }

        private class AisVesselCardObj
        {
            public string VesselName { get; set; }

            public string Dwt { get; set; }

            public string Built { get; set; }

            public string OpenDate { get; set; }

            public List<AreaItemObj> OpenArea { get; set; }
        }

        /// <summary>
        /// An unrecognised action type, including a missing one, goes to the default branch and is
        /// handed to mmaHandler.RunCardApi instead of failing here.
        /// </summary>
        public override Task<ApiResult> HandleRequestAsync(ApiParams param)
        {            
            var actionType = JaldevoUtil. Get<string>(param, HandlerConst.ACTION_TYPE);
            switch (actionType)
            {
                case nameof(ActionType.LOAD_MMA_AIS_VESSEL_CARD):
                    return Task.FromResult(LoadAisVesselCard());
                case nameof(ActionType.LOAD_MMA_AIS_VESSEL_NAMES):
                    return LoadAisVesselNames();
                case nameof(ActionType.MMA_AIS_VESSELS_SEARCH):
                    return SearchAisVesselsByName(param);
                case nameof(ActionType.OPEN_VESSEL_IN_MONITOR):
                    return Task.FromResult(OpenVesselInMonitor(param));
                case nameof(ActionType.OPEN_VESSEL_IN_DISTANCE):
                    return Task.FromResult(OpenVesselInDistance(param));
                default:
                    return mmaHandler.RunCardApi(param);
            }
        }

        /// <summary>
        /// Reads straight from tonnageItem. Areas must be non-null because Select runs on it
        /// directly, and an empty Areas list gives an empty OpenArea.
        /// </summary>
        ApiResult LoadAisVesselCard()
        {
            List<AreaItem> areaItems = tonnageItem.Areas;
            var data = new AisVesselCardObj()
            {
                VesselName = tonnageItem.FullName,
                Dwt = tonnageItem.GetAttr(HandlerConst.TPI_ATTR_11_TONNAGE_OF_WEIGHT),
                Built = tonnageItem.GetAttr(HandlerConst.TPI_ATTR_12_TONNAGE_CONSTRUCTION_YEAR),
                OpenDate = tonnageItem.GetAttr(HandlerConst.TPI_ATTR_58_TONNAGE_OPEN_DATE),
                OpenArea = areaItems.Select(AreaItemObj.From).ToList()
            };
            return ApiResult.OK(data);
        }

        async Task<ApiResult> LoadAisVesselNames()
        {
            var names = await new MmaAisVesselsSearchData().GetVesselNamesAsync(tonnageItem);
            return ApiResult.OK(names);
        }
        class AisVesselSearchRequestObj
        {
            public string VesselName { get; set; }
        }

        async Task<ApiResult> SearchAisVesselsByName(ApiParams param)
        {
            var requestObj = param.GetApiParam<AisVesselSearchRequestObj>();
            var ais = await new MmaAisVesselsSearchData().SearchAisVesselsAsync(tonnageItem, requestObj.VesselName);
            // TryAdd keeps the first vessel stored for an id, so a later search that returns the
            // same id leaves the earlier object in the cache.
            foreach (var aisVessel in ais)
                searchedVessels.TryAdd((long)aisVessel.VesselId, aisVessel);

            var list = ais.Select(x => new MmaAisVesselObj(x)).ToList();
            return ApiResult.OK(list);
        }

        class AisVesselRequestObj
        {
            public long? VesselId { get; set; }
        }

        ApiResult OpenVesselInDistance(ApiParams param)
        {
            var foundVessel = FindRequestedVessel(param);
            // This runs on the UI thread because CheckProgramInfo may show message boxes. The
            // request still returns OK when the program is missing or too old.
            Dispatcher.Invoke(() =>
            {
                var programInfo = CheckProgramInfo(DistanceProgramAvailable(), "Ship Distance Program", 419);
                if (programInfo == null)
                    return;
                JaldevoUtil.StartExternalProcess(programInfo.RootPath, programInfo.ExeName, GetParameter(foundVessel));
            });
            return ApiResult.OK();
        }

        ApiResult OpenVesselInMonitor(ApiParams param)
        {
            var foundVessel = FindRequestedVessel(param);
            Dispatcher.Invoke(() =>
            {
                var programInfo = CheckProgramInfo(MonitorProgramAvailable(), "Jaldevo Monitoring", 27);
                if (programInfo == null)
                    return;
                // Writes the one selected vessel to a new RDML file and then passes that file's
                // path to the monitoring program as an argument.
                var logData = new RdmlData();
                logData.IsSaveOtherDevice = false;
                logData.VesselList = new List<AisVessel>() { foundVessel };
                string filepath = BuildExportFilePath(HandlerConst.TITLE_MONITOR, HandlerConst.FILE_EXTENSION_RDML);
                logData.SaveRdmlData(filepath, true);
                JaldevoUtil.StartExternalProcess(programInfo.RootPath, programInfo.ExeName, JaldevoUtil.ConvertToArgsString(programInfo.RootPath, filepath));
            });
            return ApiResult.OK();
        }

        AisVessel FindRequestedVessel(ApiParams param)
        {
            var requestObj = param.GetApiParam<AisVesselRequestObj>();
            long? mmsi = requestObj.VesselId;
            // Only ids cached by SearchAisVesselsByName are expected here. A null VesselId throws
            // at the cast to long.
            return searchedVessels[(long)mmsi];
        }

        /// <summary>
        /// Returns the info only when the program is installed and its build number is at least
        /// minimumBuildNumber. For example, build 400 checked against 419 shows the version message
        /// and returns null. If the user confirms that message, a second restriction notice
        /// follows. Callers stop when the result is null.
        /// </summary>
        NTPProgramInfo CheckProgramInfo(NTPProgramInfo programInfo, string productName, int minimumBuildNumber)
        {
            if (programInfo == null)
            {
                string msg = Util.GetLocMessage(nameof(MmaStringLoc.No_Prgram_Installed), productName);
                JaldevoUtil.ShowMessageBox(msg);
                return null;
            }
            if (programInfo.GetBuildNumber() < minimumBuildNumber)
            {
                var content = $"{JaldevoUtil.GetLocation(nameof(MmaStringLoc.It_requires), programInfo.GetVersion())}{Environment.NewLine}{JaldevoUtil.GetLocation(nameof(MmaStringLoc.Targvss_specification))}";
                if (JaldevoUtil.ShowMessageBox(content))
                {
                    JaldevoUtil.ShowMessageBox(MmaMessage.Targvss_4model_restriction);
                }
                return null;
            }
            return programInfo;
        }

        private static string BuildExportFilePath(string directoryName, string extension)
        {
            // The base folder depends on the tool version. directoryName becomes a subfolder under
            // it, created when it does not exist yet.
            var directoryPath = Path.Combine(JaldevoUtil.IsToolVer2() ? HandlerConst.PATH_PAS_TOOL_VER2_EXPORT : HandlerConst.PATH_PAS_IMAGE, directoryName);
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            // The file name always starts with TITLE_MONITOR, whatever directoryName is, followed
            // by a file-time stamp of the current moment.
            return Path.Combine(directoryPath, $"{HandlerConst.TITLE_MONITOR}_{DateTime.Now.ToFileTimeUtc()}{extension}");
        }

    }
}
