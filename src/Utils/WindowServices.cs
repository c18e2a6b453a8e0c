using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LanvaNo.Utils
{
    /// <summary>
    /// Walks the element tree of a window.
    /// </summary>
    public static class WindowServices
    {
        /// <summary>
        /// The parent of <paramref name="element"/> in the visual tree; for an element that is not
        /// a visual (a run of text, say), its logical parent. Null at the root.
        /// </summary>
        public static DependencyObject GetParentVisual(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
                return VisualTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
