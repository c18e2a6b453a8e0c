using Jaldevo.App.Controls;
using System.Windows;

namespace Jaldevo.App.Helpers
{
    public static class MessageBoxService
    {
        public static void Warning(Window owner, string message)
            => MessageBox.Show(owner, message, LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Warning);

        public static void ShowMessage(Window owner, string text)
            => MessageBox.Show(owner, text, LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Information);

        /// <summary>Asks the question; true for yes.</summary>
        public static bool ShowQuestion(Window owner, string text)
            => MessageBox.Show(owner, text, LanvaNo.CommonCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    public static class TextEditHelpers
    {
        /// <summary>Shows the text in the editor.</summary>
        public static void SetLoad(this GeneralTextEdit edit, string text) => edit.SetText(text);
    }
}
