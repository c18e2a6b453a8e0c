using System.Windows;

namespace Jaldevo.App.Windows
{
    public static partial class WindowHelper
    {
        /// <summary>Shows the window over its owner until it closes.</summary>
        public static bool? ShowModalDialog(Window window) => window.ShowDialog();
    }
}
