using Jaldevo.App.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows
{
    /// <summary>Sign-out: the other windows close, the session ends and the window closes (moved from MainWindow.Lifecycle).</summary>
    public partial class MainWindow
    {
        /// <summary>True while the window closes for a sign-out; the program then shows the sign-in window again.</summary>
        internal bool IsClosingForSignOut => isSignOutClosing;

        private void CloseOtherWindowsForSignOut()
        {
            foreach (var window in GetOtherOpenedWindows().ToList())
            {
                // Only BaseWindow instances that are shown are closed.
                if (window.IsLoaded && window is BaseWindow baseWindow)
                {
                    baseWindow.Close();
                }
            }
        }

        private IEnumerable<Window> GetOtherOpenedWindows()
        {
            return GetInstances().Where(x => x != this);
        }

        public async void CloseForSignOut()
        {
            if (isTrayQuit == true)
            {
                // Gives Outlook one second to handle its suspend event before the windows are torn
                // down.
                await Task.Delay(1000); // Let outlook handle suspend event
            }

            var window = this;

            // Closes other windows before the view model signs out; windows still opening are left
            // alone.
            window.CloseOtherWindowsForSignOut();

            await viewModel.SignOut();

            // The flag is raised only around Close so that Window_Closing lets this close through,
            // and it is cleared again at once.
            isSignOutClosing = true;
            window.Close();
            isSignOutClosing = false;
        }
    }

    /// <summary>The program's windows as one: ending them ends the program.</summary>
    public static class WindowsStore
    {
        public static void Shutdown() => Application.Current.Shutdown();
    }
}
