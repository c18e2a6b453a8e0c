// Stand-in for DevExpress WPF: turns SVG files into WPF images. It draws the SVG shapes that
// icons use (path, rect, circle, ellipse, line, polygon, polyline, nested g) with their fill and
// stroke; a palette or a foreground brush can repaint them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>
    /// Only path, rect, circle, ellipse, line, polygon, polyline and nested g elements are drawn,
    /// and any other element, such as text or use, is skipped; the DevExpress SVG support covers
    /// more of the format.
    /// </summary>
    public static class ImageHelper
    {
        private static readonly Dictionary<string, ImageSource> Cache = new Dictionary<string, ImageSource>();

        /// <summary>An SVG shipped with the application, named relative to its resource root.</summary>
        public static ImageSource ImageFromSvgFileName(string fileName) =>
            CreateImageFromSvgPath(new Uri("pack://application:,,,/" + fileName.TrimStart('/')), null, null, null, null, null, true, true);

        /// <summary>
        /// Renders the SVG at <paramref name="uri"/>; <paramref name="scale"/> or <paramref name="size"/>
        /// resize it, <paramref name="palette"/> and <paramref name="foreground"/> repaint it. Returns null
        /// when the file can't be read.
        /// </summary>
        public static ImageSource CreateImageFromSvgPath(Uri uri, double? scale, Size? size, WpfSvgPalette palette,
            string state, Brush foreground, bool useCache, bool freeze)
        {
            if (uri == null)
                return null;
            string key = string.Join("|", uri, scale, size, palette?.GetHashCode(), state, foreground);
            lock (Cache)
                if (useCache && Cache.TryGetValue(key, out var cached))
                    return cached;
            ImageSource image;
            try
            {
                using (var stream = Open(uri))
                    image = stream == null ? null : Render(XDocument.Load(stream).Root, scale, size, palette, foreground);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is FormatException || ex is InvalidOperationException)
            {
                image = null;
            }
            if (image != null && freeze && image.CanFreeze)
                image.Freeze();
            if (useCache)
                lock (Cache)
                    Cache[key] = image;
            return image;
        }

        private static Stream Open(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
                uri = new Uri(new Uri("pack://application:,,,/"), uri);
            if (uri.IsFile)
                return File.Exists(uri.LocalPath) ? File.OpenRead(uri.LocalPath) : null;
            return Application.GetResourceStream(uri)?.Stream;
        }

        private static ImageSource Render(XElement svg, double? scale, Size? size, WpfSvgPalette palette, Brush foreground)
        {
            var group = new DrawingGroup();
            Rect box = ViewBox(svg);
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(box)));
            foreach (var element in svg.Elements())
                Draw(element, group, palette, foreground ?? Brushes.Black, null);
            group.ClipGeometry = new RectangleGeometry(box);
            double sx = scale ?? 1, sy = scale ?? 1;
            if (size.HasValue && box.Width > 0 && box.Height > 0)
            {
                sx = size.Value.Width / box.Width;
                sy = size.Value.Height / box.Height;
            }
            if (sx != 1 || sy != 1)
                group.Transform = new ScaleTransform(sx, sy);
            return new DrawingImage(group);
        }

        private static Rect ViewBox(XElement svg)
        {
            var parts = ((string)svg.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts?.Length == 4)
                return new Rect(Num(parts[0]), Num(parts[1]), Num(parts[2]), Num(parts[3]));
            return new Rect(0, 0, Num(Attr(svg, "width") ?? "16"), Num(Attr(svg, "height") ?? "16"));
        }

        /// <summary>
        /// Fill is passed down from enclosing g elements, but stroke and stroke-width are read from
        /// each shape alone, and opacity attributes are never read, although SVG inherits strokes
        /// and applies opacity.
        /// </summary>
        private static void Draw(XElement element, DrawingGroup target, WpfSvgPalette palette, Brush defaultFill, string inheritedFill)
        {
            string fill = Style(element, "fill") ?? inheritedFill;
            Geometry geometry = Shape(element);
            if (element.Name.LocalName == "g")
            {
                var inner = new DrawingGroup { Transform = Transform((string)element.Attribute("transform")) };
                foreach (var child in element.Elements())
                    Draw(child, inner, palette, defaultFill, fill);
                target.Children.Add(inner);
                return;
            }
            if (geometry == null)
                return;
            geometry.Transform = Transform((string)element.Attribute("transform"));
            string className = (string)element.Attribute("class");
            Brush brush = Paint(fill, className, palette, defaultFill);
            Pen pen = null;
            string stroke = Style(element, "stroke");
            if (stroke != null && stroke != "none")
                pen = new Pen(Paint(stroke, className, palette, defaultFill), Num(Style(element, "stroke-width") ?? "1"));
            target.Children.Add(new GeometryDrawing(brush, pen, geometry));
        }

        private static Geometry Shape(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "path":
                    return Geometry.Parse((string)e.Attribute("d") ?? "");
                case "rect":
                    double rx = Num(Attr(e, "rx") ?? "0");
                    return new RectangleGeometry(new Rect(Num(Attr(e, "x") ?? "0"), Num(Attr(e, "y") ?? "0"), Num(Attr(e, "width")), Num(Attr(e, "height"))), rx, Num(Attr(e, "ry") ?? rx.ToString(CultureInfo.InvariantCulture)));
                case "circle":
                    double r = Num(Attr(e, "r"));
                    return new EllipseGeometry(new Point(Num(Attr(e, "cx") ?? "0"), Num(Attr(e, "cy") ?? "0")), r, r);
                case "ellipse":
                    return new EllipseGeometry(new Point(Num(Attr(e, "cx") ?? "0"), Num(Attr(e, "cy") ?? "0")), Num(Attr(e, "rx")), Num(Attr(e, "ry")));
                case "line":
                    return new LineGeometry(new Point(Num(Attr(e, "x1")), Num(Attr(e, "y1"))), new Point(Num(Attr(e, "x2")), Num(Attr(e, "y2"))));
                case "polygon":
                case "polyline":
                    string points = (string)e.Attribute("points") ?? "";
                    if (points.Trim().Length == 0)
                        return null;
                    return Geometry.Parse("M" + points + (e.Name.LocalName == "polygon" ? "Z" : ""));
                default:
                    return null;
            }
        }

        private static Brush Paint(string value, string className, WpfSvgPalette palette, Brush defaultFill)
        {
            if (value == "none")
                return null;
            Color? color = null;
            if (value != null && value != "currentColor")
                color = (Color)ColorConverter.ConvertFromString(value);
            Brush repainted = palette?.Find(className, color);
            if (repainted != null)
                return repainted;
            return color.HasValue ? new SolidColorBrush(color.Value) : defaultFill;
        }

        /// <summary>
        /// Only translate, scale, rotate and matrix are built here; skewX and skewY, which SVG also
        /// defines, are skipped.
        /// </summary>
        private static Transform Transform(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            var group = new TransformGroup();
            foreach (var part in value.Split(new[] { ')' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pieces = part.Split('(');
                if (pieces.Length != 2)
                    continue;
                double[] n = pieces[1].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Num).ToArray();
                switch (pieces[0].Trim())
                {
                    case "translate": group.Children.Add(new TranslateTransform(n[0], n.Length > 1 ? n[1] : 0)); break;
                    case "scale": group.Children.Add(new ScaleTransform(n[0], n.Length > 1 ? n[1] : n[0])); break;
                    case "rotate": group.Children.Add(n.Length == 3 ? new RotateTransform(n[0], n[1], n[2]) : new RotateTransform(n[0])); break;
                    case "matrix": group.Children.Add(new MatrixTransform(n[0], n[1], n[2], n[3], n[4], n[5])); break;
                }
            }
            return group;
        }

        /// <summary>A presentation attribute, or the same property inside the style attribute.</summary>
        private static string Style(XElement e, string name)
        {
            string style = (string)e.Attribute("style");
            if (style != null)
                foreach (var declaration in style.Split(';'))
                {
                    var pair = declaration.Split(':');
                    if (pair.Length == 2 && pair[0].Trim() == name)
                        return pair[1].Trim();
                }
            return Attr(e, name);
        }

        private static string Attr(XElement e, string name) => (string)e.Attribute(name);

        /// <summary>
        /// Reads only the leading number of a length, so units and percentages are dropped: "50%"
        /// becomes 50 user units, not half of the viewport as SVG defines.
        /// </summary>
        private static double Num(string value) =>
            double.Parse(new string((value ?? "0").TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-' || c == 'e' || c == 'E').ToArray()), CultureInfo.InvariantCulture);
    }

    public static class LayoutHelper
    {
        /// <summary>The nearest ancestor of type T of <paramref name="element"/> (visual tree first, then logical).</summary>
        public static T FindParentObject<T>(DependencyObject element) where T : class
        {
            for (var current = element; current != null; current = Parent(current))
                if (current is T match)
                    return match;
            return null;
        }

        private static DependencyObject Parent(DependencyObject element) =>
            (element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null)
            ?? LogicalTreeHelper.GetParent(element);
    }
}
