using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>A window's size: the one it starts with, the least it may have, and keeping to the screen.</summary>
    public partial class BaseWindow
    {
        /// <summary>The least size the window may be made.</summary>
        public Size MinSize
        {
            get => new Size(MinWidth, MinHeight);
            set
            {
                MinWidth = value.Width;
                MinHeight = value.Height;
            }
        }

        /// <summary>The size the window starts with (0 where its markup gives none).</summary>
        protected Size InitSize => new Size(double.IsNaN(Width) ? 0 : Width, double.IsNaN(Height) ? 0 : Height);

        /// <summary>The bounds of the window that this one opens over.</summary>
        public WindowPosition Position
        {
            get => WindowPosition;
            set => WindowPosition = value;
        }

        protected void SetWindowSize(Size size)
        {
            if (!double.IsNaN(size.Width))
                Width = size.Width;
            if (!double.IsNaN(size.Height))
                Height = size.Height;
        }

        protected void FitToScreen() => WindowPlacementExtensions.FitToScreen(this);

        /// <summary>Keeps a resized window within the screen.</summary>
        protected void WhenWindowSizeChanged() => FitToScreen();
    }

    public partial class WindowPosition
    {
        /// <summary>Opens the window centred over these bounds.</summary>
        public void ApplyTo(Window window)
        {
            if (window is BaseWindow baseWindow)
                baseWindow.WindowPosition = this;
            else
                SetWindowBound(window);
        }
    }

    public static class WindowPositionExtensions
    {
        /// <summary>The window's bounds, for a window to open over it.</summary>
        public static WindowPosition ToWindowPosition(this Window window, WindowStartupLocation location)
        {
            if (window == null || location == WindowStartupLocation.CenterScreen)
            {
                var area = SystemParameters.WorkArea;
                return new WindowPosition { Left = area.Left, Top = area.Top, Width = area.Width, Height = area.Height };
            }
            return new WindowPosition { Left = window.Left, Top = window.Top, Width = window.ActualWidth, Height = window.ActualHeight };
        }
    }

    /// <summary>Where the program may show its windows.</summary>
    public class WindowManager
    {
        public static WindowManager Instance { get; } = new WindowManager();

        /// <summary>True when the bounds lie at least partly on the screen.</summary>
        public bool CanShow(WindowPosition position)
            => new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight)
                .IntersectsWith(new Rect(position.Left, position.Top, position.Width, position.Height));
    }
}
