using System.Windows;
using System.Windows.Input;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>What the program's windows share in their handlers.</summary>
        public static class Helper
        {
            public static class ExtensionHelper
            {
                /// <summary>A window's keys: Escape closes it.</summary>
                public static void KeyEventHandler(object sender, KeyEventArgs e, Window window)
                {
                    if (e.Key == Key.Escape)
                    {
                        e.Handled = true;
                        window.Close();
                    }
                }
            }
        }
    }
}
