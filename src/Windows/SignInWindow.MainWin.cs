using Jaldevo.App.Windows;
using System.Windows;

namespace LanvaNo.Windows
{
    public partial class SignInWindow
    {
        /// <summary>An open sign-in window follows the given window when that moves.</summary>
        public static void RelocationWindow(Window owner)
        {
            var window = GetCurrentWindow();
            if (window != null && window != owner)
                owner.GetWindowPosition().SetWindowBound(window);
        }
    }
}
