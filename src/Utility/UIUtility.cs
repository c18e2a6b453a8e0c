using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace LanvaNo.Utility
{
    /// <summary>
    /// Pictures drawn for the user interface.
    /// </summary>
    public static class UIUtility
    {
        /// <summary>
        /// A round avatar of <paramref name="width"/> by <paramref name="height"/> showing the first
        /// letter of <paramref name="text"/> in upper case. A null background is steel blue and a
        /// null foreground white. A zero size gives an empty picture.
        /// </summary>
        public static ImageSource CreateFirstLetterImage(string text, Brush background, Brush foreground, int width, int height)
        {
            var drawing = new DrawingGroup();
            if (width > 0 && height > 0)
            {
                var bounds = new Rect(0, 0, width, height);
                var letter = StringInfo.GetNextTextElement((text ?? string.Empty).Trim()).ToUpper(CultureInfo.CurrentCulture);
                var fill = foreground ?? Brushes.White;
                var formatted = new FormattedText(letter, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), System.Math.Min(width, height) * 0.5, fill, 1.0);
                var origin = new Point((width - formatted.Width) / 2, (height - formatted.Height) / 2);

                drawing.Children.Add(new GeometryDrawing(background ?? Brushes.SteelBlue, null, new EllipseGeometry(bounds)));
                drawing.Children.Add(new GeometryDrawing(fill, null, formatted.BuildGeometry(origin)));
            }

            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
