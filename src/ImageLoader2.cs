using System.Windows;
using System.Windows.Media;

/// <summary>
/// The program's named images: SVG files in its image folder, Images/cargomessage2015/{name}.svg.
/// </summary>
public static class ImageLoader2
{
    internal const string Folder = "Images/cargomessage2015/";

    /// <summary>The named image, drawn at the given size or at its own size when null.</summary>
    public static ImageSource LoadImage(string name, Size? size)
    {
        return ImageLoader.GetImage(Folder + name + ".svg", size);
    }

    /// <summary>The image at the given path, drawn at the given size or at its own size when null.</summary>
    public static ImageSource vwy(string path, Size? size) => ImageLoader.GetImage(path, size);
}
