using System;
using System.Windows;

namespace Jaldevo.App.Windows
{
    public static class DialogUtilHelper
    {
        /// <summary>Shows what went wrong under the given message.</summary>
        public static void ShowError(Exception exception, string caption, string message)
        {
            MessageBox.Show(message + Environment.NewLine + exception.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
