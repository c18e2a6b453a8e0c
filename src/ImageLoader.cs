/*
 * Builds WPF images from SVG resources packed with the application using DevExpress ImageHelper,
 * optionally recoloured through a palette, and keeps each one in a process-wide cache. The named
 * properties are fixed 49×49 icons, some recoloured through the "CustomColor" palette entry. Each
 * GetImage overload adds the pack URI prefix, fills a request object and builds a key. It passes
 * request.CreateImage to GetCached, which runs it only on a cache miss. Overloads taking WPF
 * colours convert them to System.Drawing.Color and call the shared overload.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;

public static class ImageLoader
{
    private static readonly ConcurrentDictionary<string, ImageSource> Cache = new();

    /// <summary>
    /// Every read goes through GetImage, so after the first read each property returns the cached
    /// instance.
    /// </summary>
    public static ImageSource HighImportanceImage =>
        GetImage("Images/cargomessage2015/High.svg", new Size(49, 49));

    public static ImageSource HasMemoImage =>
        GetImage("Images/cargomessage2015/HasMemo.svg", new Size(49, 49),
            (Color) ColorConverter.ConvertFromString("#FD6300"), "CustomColor");

    public static ImageSource AlarmImage =>
        GetImage("Images/cargomessage2015/Flag.svg", new Size(49, 49));

    public static ImageSource StarredImage =>
        GetImage("Images/cargomessage2015/Starred.svg", new Size(49, 49),
            (Color) ColorConverter.ConvertFromString("#FCDA1E"), "CustomColor");

    public static ImageSource UnstarredImage =>
        GetImage("Images/cargomessage2015/Unstarred.svg", new Size(49, 49));

    public static ImageSource HasCardsImage =>
        GetImage("Images/cargomessage2015/HasCards.svg", new Size(49, 49),
            (Color) ColorConverter.ConvertFromString("#ef8b36"), "CustomColor");

    public static ImageSource ErrorImage =>
        GetImage("Images/cargomessage2015/Routing.svg", new Size(49, 49));

    public static ImageSource StarredImage2 =>
        GetImage("Images/cargomessage2015/RoutingFilled.svg", new Size(49, 49),
            (Color) ColorConverter.ConvertFromString("#1c86ee"), "CustomColor");

    public static ImageSource InfoImage =>
        GetImage("Images/cargomessage2015/Info.svg", new Size(49, 49));

    public static ImageSource CheckImage =>
        GetImage("Images/cargomessage2015/Check.svg", new Size(49, 49));

    /// <summary>
    /// With a null size the key ends in ";" and no size text, so unsized and sized requests for one
    /// path get separate entries.
    /// </summary>
    public static ImageSource GetImage(string resource, Size? size = null)
    {
        ImageRequest request = new ImageRequest();
        request.ResourcePath = GetResourcePath(resource);
        request.Size = size;
        // Cached by path and size, so each requested size gets its own entry.
        return GetCached(string.Concat(request.ResourcePath, ";", request.Size?.ToString()), request.CreateImage);
    }

    public static ImageSource GetImage(string resource, System.Drawing.Color color, string paletteKey = "CustomColor") =>
        GetImage(resource, null, color, paletteKey);

    public static ImageSource GetImage(string resource, Color color, string paletteKey = "CustomColor") =>
        GetImage(resource, null, color, paletteKey);

    public static ImageSource GetImage(
        string resource,
        Size? size,
        System.Drawing.Color color,
        string paletteKey = "CustomColor")
    {
        PaletteImageRequest request = new PaletteImageRequest();
        request.ResourcePath = GetResourcePath(resource);
        request.Size = size;
        request.ColorName = paletteKey;
        request.Color = color;
        // ToArgb puts alpha in the top byte and X8 pads the value to eight hex digits, so opaque
        // #FD6300 becomes "#FFFD6300".
        string colorKey = string.Format("#{0:X8}", request.Color.ToArgb());
        // The key holds path, colour, palette key and size, so each combination gets its own entry.
        return GetCached(string.Concat(request.ResourcePath, ";", colorKey, ";", request.ColorName, ";",
            request.Size?.ToString()), request.CreateImage);
    }

    public static ImageSource GetImage(
        string resource,
        Size? size,
        Color color,
        string paletteKey = "CustomColor")
    {
        // The colour is copied channel by channel with alpha kept, so a WPF colour and the
        // matching System.Drawing colour produce the same key and share one entry.
        return GetImage(resource, size, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), paletteKey);
    }

    public static ImageSource GetImage(string resource, WpfSvgPalette palette)
    {
        SvgPaletteRequest request = new SvgPaletteRequest();
        request.ResourcePath = GetResourcePath(resource);
        request.Palette = palette;
        // Unlike the other overloads, this key uses ":" and carries no size, since the image is
        // drawn at its own size.
        return GetCached(string.Format("{0}:{1}", request.ResourcePath, request.Palette.GetHashCode()),
            request.CreateImage);
    }

    private static string GetResourcePath(string resource) =>
        string.Concat("pack://application:,,,/", resource);

    /// <summary>
    /// On a miss, createImage runs and the indexer stores its result, replacing any entry stored
    /// for the same key in the meantime. Entries are never removed.
    /// </summary>
    private static ImageSource GetCached(string key, Func<ImageSource> createImage)
    {
        if (Cache.TryGetValue(key, out ImageSource imageSource))
        {
            return imageSource;
        }

        imageSource = createImage();
        Cache[key] = imageSource;
        return imageSource;
    }

    /// <summary>
    /// Holds the arguments so that CreateImage can be handed to GetCached as a delegate and run
    /// only on a miss.
    /// </summary>
    internal sealed class ImageRequest
    {
        public string ResourcePath;
        public Size? Size;

        internal ImageSource CreateImage()
        {
            return ImageHelper.CreateImageFromSvgPath(new Uri(ResourcePath, UriKind.RelativeOrAbsolute), null, Size,
                null, null, null, true, true);
        }
    }

    internal sealed class PaletteImageRequest
    {
        public string ColorName;
        public System.Drawing.Color Color;
        public string ResourcePath;
        public Size? Size;

        internal ImageSource CreateImage()
        {
            // Each image gets a new palette that holds only the one colour, named ColorName and
            // converted back to WPF channels.
            WpfSvgPalette palette = new WpfSvgPalette();
            palette.Colors.Add(new SvgColor
            {
                Name = ColorName,
                Value = System.Windows.Media.Color.FromArgb(Color.A, Color.R, Color.G, Color.B)
            });
            return ImageHelper.CreateImageFromSvgPath(new Uri(ResourcePath, UriKind.RelativeOrAbsolute), null, Size,
                palette, null, null, true, true);
        }
    }

    internal sealed class SvgPaletteRequest
    {
        public string ResourcePath;
        public WpfSvgPalette Palette;

        internal ImageSource CreateImage()
        {
            Uri uri = new Uri(ResourcePath, UriKind.RelativeOrAbsolute);
            return ImageHelper.CreateImageFromSvgPath(uri, null, null, Palette, null, null, true, true);
        }
    }
}
