using Jaldevo.App.Dialogs;
using System.Windows;

namespace LanvaNo.Dialogs.Alert
{
    /// <summary>
    /// Tells the user something over a window of the program.
    /// </summary>
    public static partial class MessageAlert
    {
        public static void ShowMessage(string message, Window owner, MessageDialogType type)
        {
            MessageDialog.Show(message, owner, type);
        }
    }
}
