using System.Windows.Media;

/// <summary>
/// Named images of the program painted in a colour.
/// </summary>
public static class InstanceHolder048
{
    /// <summary>
    /// The named image (see ImageLoader2) with its parts of palette class paletteKey painted in
    /// the colour.
    /// </summary>
    public static ImageSource LoadTintedImage(string name, System.Drawing.Color color, string paletteKey)
    {
        return ImageLoader.GetImage(ImageLoader2.Folder + name + ".svg", color, paletteKey);
    }
}
