using Newtonsoft.Json;
using System.Globalization;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The DWT option window's page and the handler of the page's DWT presets.</summary>
    public partial class MmaDwtOptionWindow
    {
        private readonly DwtOptionApi dwtOptionHandler = new DwtOptionApi();
        private bool isModal;

        protected override string PageUrl => BuildPageUrl();

        /// <summary>The window's id in the page's address, which its requests carry back.</summary>
        private string WindowUrl => "windowId=" + GetHashCode().ToString(CultureInfo.InvariantCulture);

        public new bool? ShowDialog()
        {
            isModal = true;
            return base.ShowDialog();
        }

        /// <summary>Whether the window is open as a dialog, which its dialog result closes.</summary>
        private static bool IsWindowOpen(MmaDwtOptionWindow window) => window.isModal && window.IsVisible;

        private static T JsonParse<T>(string body) => JsonConvert.DeserializeObject<T>(body);
    }
}
