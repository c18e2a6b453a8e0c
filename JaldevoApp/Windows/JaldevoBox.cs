using System.Windows;

namespace Jaldevo.Common.Windows
{
    /// <summary>The program's short message boxes.</summary>
    public static class JaldevoBox
    {
        /// <summary>Tells the user what to check before going on.</summary>
        public static void ShowCheckList(string message)
        {
            MessageBox.Show(message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Asks the user to confirm; true for yes.</summary>
        public static bool ShowConfirm(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }
    }
}
