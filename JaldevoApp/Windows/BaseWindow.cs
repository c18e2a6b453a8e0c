using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>
    /// The base of the program's windows.
    /// </summary>
    public partial class BaseWindow : Window
    {
        /// <summary>Asks whether to delete the selected item; true when the user says yes.</summary>
        protected static bool ShowDeleteConfirmationWindow(Window owner)
        {
            return MessageBox.Show(owner, "Do you want to delete the selected item?", LanvaNo.CommonCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>Whether the window takes no input while a window it owns is open.</summary>
        public bool IsBlocked { get => !IsEnabled; set => IsEnabled = !value; }

        /// <summary>Whether the window was closed.</summary>
        public bool IsClosed { get; private set; }

        protected override void OnClosed(System.EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }

        /// <summary>Shows the window as a dialog once the caller's work has yielded; ends when it closes.</summary>
        public async System.Threading.Tasks.Task<bool?> ShowDialogAsync()
        {
            await System.Windows.Threading.Dispatcher.Yield();
            return ShowDialog();
        }

        /// <summary>The size the window has on the screen.</summary>
        public Size ActualSize => new Size(ActualWidth, ActualHeight);

        /// <summary>Warns the user about what stops the window from going on.</summary>
        public static void ShowCommonWarningWindow(Window owner, string message)
        {
            MessageBox.Show(owner, message, LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
