using System.Windows;

namespace Jaldevo.App.Windows
{
    public static class ViewUtil
    {
        public static void CloseWindow(Window window)
        {
            window.Close();
        }
    }
}
