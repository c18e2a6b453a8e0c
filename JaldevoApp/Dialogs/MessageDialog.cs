using System.Windows;

namespace Jaldevo.App.Dialogs
{
    /// <summary>
    /// The program's message box, shown over its owner window.
    /// </summary>
    public static partial class MessageDialog
    {
        public static MessageBoxResult Show(string message, Window owner)
        {
            return MessageBox.Show(owner, message, owner.Title);
        }

        /// <summary>Shows the message with the icon of its kind.</summary>
        public static MessageBoxResult Show(string message, Window owner, MessageDialogType type)
        {
            var image = type == MessageDialogType.Error ? MessageBoxImage.Error : MessageBoxImage.Information;
            return MessageBox.Show(owner, message, owner.Title, MessageBoxButton.OK, image);
        }
    }
}
