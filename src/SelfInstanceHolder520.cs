using System.Windows;
using System.Windows.Media;

/// <summary>
/// Named images of the program painted in a colour, at a given size.
/// </summary>
public static class SelfInstanceHolder520
{
    /// <summary>
    /// The named image (see ImageLoader2) at the size, with its parts of palette class paletteKey
    /// painted in the colour.
    /// </summary>
    public static ImageSource LoadTintedImage(string name, Size size, Color color, string paletteKey)
    {
        return ImageLoader.GetImage(ImageLoader2.Folder + name + ".svg", size, color, paletteKey);
    }
}
