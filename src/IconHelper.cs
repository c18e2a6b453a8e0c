using System.Windows;
using System.Windows.Media;

/// <summary>
/// The program's SVG icons by name.
/// </summary>
public static class IconHelper
{
    /// <summary>The icon with the name, one of the named images (see NamedImages).</summary>
    public static ImageSource FindIconSvg(string name, Size? size)
    {
        return NamedImages.LoadImage(name, size);
    }
}
