using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>
    /// The base of the program's windows.
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
