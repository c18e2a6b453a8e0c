/*
 * Wraps the message boxes the controls use, returning either a yes/no answer as a bool or the
 * box's own result.
 */
using Jaldevo.Common.Windows;
using LanvaNo.Controls.Mail;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>The message boxes that the controls ask their questions with.</summary>
    internal static class MessageBoxHelper
    {
        public static bool ShowConfirmation(Window owner, string message) => JaldevoBox.ShowConfirm(owner, message);

        /// <summary>
        /// Returns true only for OK or Yes. The Question icon type shows a question image, and
        /// every other type shows an information image; the caption is always the common caption.
        /// </summary>
        public static bool ResultInformation(MessageBoxButton button, ResultBoxIconType icon, string message) =>
            MessageBox.Show(message, Jaldevo.App.LanvaNo.CommonCaption, button, icon == ResultBoxIconType.Question ? MessageBoxImage.Question : MessageBoxImage.Information) is MessageBoxResult.OK or MessageBoxResult.Yes;

        public static MessageBoxResult ShowDialog(Window owner, string title, string message, MessageBoxButton button, MessageBoxImage image) =>
            MessageBox.Show(owner, message, title, button, image);
    }
}
