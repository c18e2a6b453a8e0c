using Jaldevo.App.Windows;

namespace LanvaNo.Windows
{
    /// <summary>The signature window's placement and closing with a dialog result.</summary>
    public partial class SignatureWindow
    {
        private static void SetPosition(WindowPosition windowPosition, BaseWindow window) => window.WindowPosition = windowPosition;

        private void Close(bool dialogResult)
        {
            // A dialog closes by its result; a window shown without ShowDialog takes none.
            try
            {
                DialogResult = dialogResult;
            }
            catch (System.InvalidOperationException)
            {
                Close();
            }
        }
    }
}
