/*
 * Shows information and error boxes owned by the window that contains the given element, or
 * unowned when there is no such window. Every box has an empty caption and an OK button.
 */
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>Messages shown over a control's window.</summary>
    public static class ShowHelpers
    {
        /// <summary>
        /// A null format counts as empty. args are inserted by string.Format, so the placeholders
        /// in format must match them.
        /// </summary>
        public static void ShowInformation(DependencyObject owner, string format, params object[] args)
            => Show(owner, string.Format(format ?? string.Empty, args), MessageBoxImage.Information);

        public static void ShowError(DependencyObject owner, string message)
            => Show(owner, message, MessageBoxImage.Error);

        private static void Show(DependencyObject owner, string message, MessageBoxImage image)
        {
            var window = Window.GetWindow(owner);
            if (window == null)
                MessageBox.Show(message, string.Empty, MessageBoxButton.OK, image);
            else
                MessageBox.Show(window, message, string.Empty, MessageBoxButton.OK, image);
        }
    }
}
