using Jaldevo.App.Dialogs;
using System.Windows;

namespace LanvaNo.Dialogs.Alert
{
    public static partial class MessageAlert
    {
        /// <summary>Tells the user of a failure over the window that holds the element.</summary>
        public static void Show(DependencyObject owner, string message)
            => ShowMessage(message, Window.GetWindow(owner), MessageDialogType.Error);
    }
}
