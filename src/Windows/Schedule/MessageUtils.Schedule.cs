using System.Windows;
using System.Windows.Controls;

namespace LanvaNo
{
    /// <summary>The questions that the schedule's event editor asks.</summary>
    public static partial class MessageUtils
    {
        /// <summary>Asks the question with OK and Cancel; the answer is the button's name ("OK", "Cancel").</summary>
        public static object Ask(Window owner, string title, string message, Orientation buttonOrientation)
            => MessageBox.Show(owner, message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question).ToString();

        /// <summary>Asks the user to confirm; true for yes.</summary>
        public static bool Confirm(Window owner, string message)
            => Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(owner, message);
    }
}
