using Jaldevo.App.Windows;
using LanvaNo.Types.Card.Tonnage;
using System.Globalization;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The tonnage history window's page, the vessel it opens on, and its size kept for the next opening.</summary>
    public partial class MmaTonnageHistoryWindow
    {
        private static Size? lastSize;
        private readonly MmaCardController mmaHandler = new MmaCardController();
        private TonnageItem tonnageItem;

        public MmaTonnageHistoryWindow()
        {
            if (lastSize is Size size)
            {
                Width = size.Width;
                Height = size.Height;
            }
            SizeChanged += MmaTonnageHistoryWindow_SizeChanged;
        }

        protected override string PageUrl => BuildPageUrl();

        private WindowPosition windowPosition { get => WindowPosition; set => WindowPosition = value; }

        /// <summary>The window's id in the page's address, which its requests carry back.</summary>
        private string WindowUrl => "windowId=" + GetHashCode().ToString(CultureInfo.InvariantCulture);

        private void SaveWindowState() => lastSize = new Size(ActualWidth, ActualHeight);
    }
}
