// Stand-in for DevExpress WPF: walks the visual tree below an element.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        /// <summary>Every visual descendant of root, depth first; none when root is null.</summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject root)
        {
            if (root == null || !(root is Visual || root is System.Windows.Media.Media3D.Visual3D))
                yield break;
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }
}
