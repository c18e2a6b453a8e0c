using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The AIS full map: opened with a filter over a window, answered by the MMA page's handler.</summary>
    public partial class MmaAisFullMapWindow
    {
        private readonly MmaAisFilterObj filter;
        private readonly Func<ApiParams, Task<ApiResult>> mmaHandler = new MmaCardController().Run;

        private MmaAisFullMapWindow(WindowPosition windowPosition, MmaAisFilterObj filter)
        {
            WindowPosition = windowPosition;
            this.filter = filter;
            SizeChanged += MmaAisFullMapWindow_SizeChanged;
        }

        private static void OpenAsDialog(MmaAisFullMapWindow window) => window.ShowDialog();

        /// <summary>Tells the page that the map's size changed.</summary>
        private Task PostMapSizeChangedMessageToPageAsync()
        {
            PostMessage(new JObject { ["type"] = "mapSizeChanged", ["width"] = ActualWidth, ["height"] = ActualHeight }.ToString());
            return Task.CompletedTask;
        }
    }
}
