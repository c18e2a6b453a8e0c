using System.Windows;

namespace Jaldevo.App.Windows
{
    public static partial class WindowHelper
    {
        public static void Close(Window window) => window.Close();

        /// <summary>
        /// Centres the window over the given position; without one the window keeps its own place.
        /// </summary>
        public static void ResetWindowPosition(WindowPosition position, Window window)
        {
            if (position == null)
                return;

            position.SetWindowBound(window);

            if (double.IsNaN(window.Width) || double.IsNaN(window.Height))
            {
                // A window without a fixed size knows it only once laid out; it is centred again then.
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) =>
                {
                    window.Loaded -= onLoaded;
                    window.Left = position.Left + (position.Width - window.ActualWidth) / 2;
                    window.Top = position.Top + (position.Height - window.ActualHeight) / 2;
                };
                window.Loaded += onLoaded;
            }
        }
    }
}
