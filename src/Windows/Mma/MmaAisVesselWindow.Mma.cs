using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using Jaldevo.Types;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>
    /// The AIS vessel window: a tonnage card's vessel among the AIS vessels that the server
    /// reports, opened over a window, its other requests answered by the MMA page's handler.
    /// </summary>
    public partial class MmaAisVesselWindow
    {
        private const string PageName = "/mma/ais-vessel";
        private readonly TonnageItem tonnageItem;
        private readonly MmaCardController mmaHandler = new MmaCardController();
        private readonly AisProgramHandler programHandler = new AisProgramHandler();

        /// <summary>The vessels that the window's name searches found, by id, for the open actions.</summary>
        private readonly ConcurrentDictionary<long, AisVessel> searchedVessels = new ConcurrentDictionary<long, AisVessel>();

        private MmaAisVesselWindow(WindowPosition windowPosition, TonnageItem tonnageItem)
        {
            WindowPosition = windowPosition;
            this.tonnageItem = tonnageItem;
            DataContext = MmaManagerVM.Instance;
            SizeChanged += MmaAisVesselWindow_SizeChanged;
        }

        protected override string PageUrl => BuildPageUrl();

        /// <summary>The window's id in the page's address, which its requests carry back.</summary>
        private string WindowUrl => "windowId=" + GetHashCode().ToString(CultureInfo.InvariantCulture);

        private bool? OpenAsDialog() => ShowDialog();

        /// <summary>Centres the window over its owner, else on the screen.</summary>
        private void Center()
        {
            var area = Owner != null ? new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight) : SystemParameters.WorkArea;
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
        }

        /// <summary>The names of the AIS vessels that bear the tonnage card's vessel's name.</summary>
        private async Task<List<string>> GetTonnageVesselNames(TonnageItem item)
            => (await mmaHandler.SearchTonnageVessels(item.VesselName)).Select(v => v.VesselName).Distinct().ToList();
    }

    /// <summary>The external program that opens an AIS vessel: the distance module.</summary>
    internal class AisProgramHandler
    {
        public ProgramInfo FindPrograms() => ProgramInfo.DistanceModule;
    }

    /// <summary>Whether the program may reach the server: not without a server address.</summary>
    internal static class WebConnectionNotAllowedMessage
    {
        public static bool IsNotAllowed() => !Uri.TryCreate(LanvaNo.Core.UserProfile.Active.ServerHost, UriKind.Absolute, out _);
    }

    /// <summary>Starts a program on a file.</summary>
    internal static class Processes
    {
        public static System.Diagnostics.Process FindByFile(ProgramInfo programInfo, string path, bool quoted)
            => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(programInfo.GetExePath(), quoted ? "\"" + path + "\"" : path) { UseShellExecute = false });
    }

    internal static class AisVesselWindowExtensions
    {
        /// <summary>A successful answer with the value as its data.</summary>
        public static ApiResult ToResult(this object value) => ApiResult.Success(value);

        public static async Task<ApiResult> ToCardResult<T>(this Task<List<T>> list) => ApiResult.Success(await list);

        public static async Task<ApiResult> ToCardResult<T>(this Task<List<T>> list, Func<List<T>, object> select) => ApiResult.Success(select(await list));

        /// <summary>The tonnage card as the AIS vessel page's address carries it.</summary>
        public static Dictionary<string, string> ToDictionary(this TonnageItem item) => new Dictionary<string, string>
        {
            ["vesselName"] = item.VesselName ?? string.Empty,
            ["dwt"] = item.Dwt.ToString(CultureInfo.InvariantCulture),
            ["built"] = item.Built?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
        };
    }
}

namespace LanvaNo.Message.Helper
{
    /// <summary>The external programs' names and their download page on the program's server.</summary>
    internal static class Constants
    {
        public const string JaldevoV2Name = "Distance";
        public const string JaldevoV3Name = "Monitor";
        public static string DownloadSiteUrl => LanvaNo.Core.UserProfile.Active.ServerHost + "programs/";
    }
}

namespace LanvaNo.Message.Views
{
    internal static class CustomMessageBox
    {
        public static MessageBoxResult Show(Window owner, string text)
            => MessageBox.Show(owner, text, owner?.Title ?? string.Empty, MessageBoxButton.YesNo);
    }
}

namespace LanvaNo.Reports
{
    using LanvaNo.Types.Area;

    /// <summary>
    /// An open-vessel file for the distance and monitor programs: the AIS vessels (and, for the
    /// distance program, the tonnage card's open areas), written as JSON.
    /// </summary>
    internal class RdmlData
    {
        public List<AisVessel> AisVessels { get; } = new List<AisVessel>();

        public List<AreaItem> OpenAreas { get; } = new List<AreaItem>();

        public void AddAisVessel(AisVessel vessel) => AisVessels.Add(vessel);

        public void MakeFile(string path, bool indented)
            => System.IO.File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(this, indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None));
    }

    internal static class OpenListReport
    {
        public static void MakeOpenVesselRdmlFile(string path, AisVessel vessel, IEnumerable<AreaItem> openAreas)
        {
            var data = new RdmlData();
            data.AddAisVessel(vessel);
            data.OpenAreas.AddRange(openAreas);
            data.MakeFile(path, false);
        }
    }

    internal static class MmaCardHandler
    {
        /// <summary>The tonnage card's open areas, as the report carries them.</summary>
        public static IEnumerable<AreaItem> OpenAreaReportData(LanvaNo.Types.Card.Tonnage.TonnageItem item) => item.OpenArea;
    }
}
