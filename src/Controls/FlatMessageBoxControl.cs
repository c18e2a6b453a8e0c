using Jaldevo.App.Dialogs;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>Message boxes shown over the window that holds a control.</summary>
    public static class FlatMessageBoxControl
    {
        public static void Warning(DependencyObject owner, string message) =>
            MessageDialog.Show(message, Window.GetWindow(owner), MessageDialogType.Error);
    }
}
