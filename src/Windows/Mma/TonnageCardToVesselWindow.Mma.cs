using Jaldevo.App.Windows;
using LanvaNo.Types.Card.Tonnage;
using Newtonsoft.Json;
using System.Globalization;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The tonnage card and the stored vessel that the window compares, and the merged card it gives back.</summary>
    public partial class TonnageCardToVesselWindow
    {
        private TonnageItem originTonnageItem;
        private Jaldevo.Types.Vessel originVessel;
        private TonnageItem result;
        private bool isModal;

        protected override string PageUrl => BuildPageUrl();

        private WindowPosition windowPosition { get => WindowPosition; set => WindowPosition = value; }

        /// <summary>The window's id in the page's address, which its requests carry back.</summary>
        private string WindowUrl => "windowId=" + GetHashCode().ToString(CultureInfo.InvariantCulture);

        public new bool? ShowDialog()
        {
            isModal = true;
            return base.ShowDialog();
        }

        /// <summary>Whether the window is open as a dialog, which its dialog result closes.</summary>
        private static bool IsWindowOpen(TonnageCardToVesselWindow window) => window.isModal && window.IsVisible;

        private static T JsonParse<T>(string body) => JsonConvert.DeserializeObject<T>(body);
    }
}
