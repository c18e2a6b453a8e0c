using System.Windows;

namespace LanvaNo.Dialogs
{
    public static class ConfirmDialogExtensions
    {
        /// <summary>Asks the question of the message key over the control's window; true when the user says yes.</summary>
        public static bool DmqMessageDialog(this FrameworkElement control, string messageKey)
        {
            return MessageBox.Show(Window.GetWindow(control), Multilingual.GetMLACode(messageKey), Jaldevo.App.LanvaNo.CommonCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }
    }
}
