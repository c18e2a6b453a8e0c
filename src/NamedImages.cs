using System.Windows;
using System.Windows.Media;

/// <summary>
/// The program's named images: SVG files in its image folder, Images/cargomessage2015/{name}.svg.
/// </summary>
public static class NamedImages
{
    internal const string Folder = "Images/cargomessage2015/";

    /// <summary>The named image, drawn at the given size or at its own size when null.</summary>
    public static ImageSource LoadImage(string name, Size? size)
    {
        return ImageLoader.GetImage(Folder + name + ".svg", size);
    }

    /// <summary>
    /// The named image with its parts of palette class paletteKey painted in the colour.
    /// </summary>
    public static ImageSource LoadTintedImage(string name, System.Drawing.Color color, string paletteKey)
    {
        return ImageLoader.GetImage(Folder + name + ".svg", color, paletteKey);
    }

    /// <summary>
    /// The named image at the size, with its parts of palette class paletteKey painted in the
    /// colour.
    /// </summary>
    public static ImageSource LoadTintedImage(string name, Size size, Color color, string paletteKey)
    {
        return ImageLoader.GetImage(Folder + name + ".svg", size, color, paletteKey);
    }
}
