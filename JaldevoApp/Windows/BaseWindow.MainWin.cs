using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jaldevo.App.Windows
{
    public partial class BaseWindow
    {
        /// <summary>The program's open windows.</summary>
        public static IEnumerable<Window> GetInstances() => Application.Current.Windows.OfType<Window>();
    }
}
