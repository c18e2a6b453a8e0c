using System;
using System.Windows;

namespace LanvaNo.Utility
{
    public enum MessageBoxIcon { None, Information, Question, Warning, Error }

    public enum MessageBoxButtons { OK, YesNo }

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

        /// <summary>Shows the text over the owner's window (none: over none); true for OK or Yes.</summary>
        public static bool Custom(string Header, string Content, double Width, MessageBoxIcon Icon, MessageBoxButtons Buttons, DependencyObject Owner)
        {
            var image = Icon == MessageBoxIcon.Error ? MessageBoxImage.Error : Icon == MessageBoxIcon.Warning ? MessageBoxImage.Warning
                : Icon == MessageBoxIcon.Question ? MessageBoxImage.Question : Icon == MessageBoxIcon.Information ? MessageBoxImage.Information : MessageBoxImage.None;
            var button = Buttons == MessageBoxButtons.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var owner = Owner as Window ?? (Owner == null ? null : Window.GetWindow(Owner));
            var result = owner == null ? MessageBox.Show(Content, Header, button, image) : MessageBox.Show(owner, Content, Header, button, image);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }
    }
}
