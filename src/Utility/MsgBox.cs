using System;
using System.Windows;

namespace LanvaNo.Utility
{
    /// <summary>
    /// Message boxes shown to the user.
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// Shows a warning with <paramref name="caption"/> as its title, and
        /// <paramref name="message"/> followed by the exception's own message as its text.
        /// </summary>
        public static void Warning(Exception ex, string caption, string message)
        {
            var text = ex == null ? message : message + Environment.NewLine + Environment.NewLine + ex.Message;
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
