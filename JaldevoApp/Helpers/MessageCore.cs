using System.Windows;

namespace Jaldevo.App.Helper
{
    /// <summary>The program's notices that belong to no window in particular.</summary>
    public static class MessageCore
    {
        public static void Alert(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
