using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>Where a window opens and how it keeps to the screen.</summary>
    public partial class BaseWindow
    {
        private WindowPosition windowPosition;

        /// <summary>The bounds of the window that this one opens over, centred on them once its size is known.</summary>
        public WindowPosition WindowPosition
        {
            get => windowPosition;
            set
            {
                windowPosition = value;
                if (value == null)
                    return;
                WindowStartupLocation = WindowStartupLocation.Manual;
                Loaded += (s, e) =>
                {
                    Left = value.Left + (value.Width - ActualWidth) / 2;
                    Top = value.Top + (value.Height - ActualHeight) / 2;
                };
            }
        }

        /// <summary>The size that the window opens with.</summary>
        public Size DefaultSize { get; set; }

        public void SetWindowPosition(WindowPosition position) => WindowPosition = position;

        /// <summary>Centres the window over its owner (CenterParent) or on the screen.</summary>
        protected static void SetWindowStartupLocation(WindowPosition position, Window window, Window owner)
        {
            if (position == WindowPosition.CenterParent && owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        protected static void AdjustOptionWindowHeight(Window window) => window.FitToScreen();
    }

    public partial class WindowPosition
    {
        public static WindowPosition CenterScreen { get; } = new WindowPosition();
        public static WindowPosition CenterParent { get; } = new WindowPosition();
    }

    public static class WindowPlacementExtensions
    {
        /// <summary>Shrinks the window to the screen's work area where it is larger.</summary>
        public static void FitToScreen(this Window window)
        {
            var area = SystemParameters.WorkArea;
            if (window.ActualHeight > area.Height)
                window.Height = area.Height;
            if (window.ActualWidth > area.Width)
                window.Width = area.Width;
        }

        /// <summary>Hides the window; with activateOwner, the owner (whose status bar shows the tasks) comes to the front.</summary>
        public static void Hide(this Window window, bool activateOwner)
        {
            window.Hide();
            if (activateOwner)
                window.Owner?.Activate();
        }
    }
}
