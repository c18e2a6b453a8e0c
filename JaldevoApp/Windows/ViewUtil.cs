using System.Windows;

namespace Jaldevo.App.Windows
{
    public static class ViewUtil
    {
        public static void CloseWindow(this Window window)
        {
            window.Close();
        }
    }
}
