using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanvaNo.Controls
{
    /// <summary>
    /// Fixed pictures of the controls.
    /// </summary>
    public static class Constants
    {
        private const double IconLength = 16;

        /// <summary>The server's purchase page of mail analysis, which the promotion shows.</summary>
        public const string PURCHASE_WITH_SOURCE = "purchase/mma?source=client";

        /// <summary>The icon of the one-column layout: a single pane.</summary>
        public static Image LayoutOptionImageSource_FitIn => CreateLayoutIcon(null);

        /// <summary>The icon of the split with a horizontal divider: one pane above the other.</summary>
        public static Image LayoutOptionImageSource_Horizontal => CreateLayoutIcon(new LineGeometry(new Point(1, IconLength / 2), new Point(IconLength - 1, IconLength / 2)));

        /// <summary>The icon of the split with a vertical divider: two panes side by side.</summary>
        public static Image LayoutOptionImageSource_Vertical => CreateLayoutIcon(new LineGeometry(new Point(IconLength / 2, 1), new Point(IconLength / 2, IconLength - 1)));

        /// <summary>
        /// A new image of a framed pane with the given divider (none when null). Each call gives its
        /// own element, since one element can stand in only one place.
        /// </summary>
        private static Image CreateLayoutIcon(Geometry divider)
        {
            var pen = new Pen(Brushes.Gray, 1);
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(null, pen, new RectangleGeometry(new Rect(1, 1, IconLength - 2, IconLength - 2))));
            if (divider != null)
                drawing.Children.Add(new GeometryDrawing(null, pen, divider));

            var source = new DrawingImage(drawing);
            source.Freeze();
            return new Image { Source = source, Width = IconLength, Height = IconLength };
        }
    }
}
