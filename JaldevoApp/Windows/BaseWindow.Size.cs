using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>A window's size as its code sets it, and where windows open.</summary>
    public partial class BaseWindow
    {
        protected void SetWindowSize(Size size)
        {
            if (!double.IsNaN(size.Width))
                Width = size.Width;
            if (!double.IsNaN(size.Height))
                Height = size.Height;
        }

        protected void FitToScreen() => WindowPlacementExtensions.FitToScreen(this);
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
