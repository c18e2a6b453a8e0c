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
    }
}
