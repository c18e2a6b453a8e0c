using System.Windows;

/// <summary>
/// Finds the theme's resources (brushes, colours) by key.
/// </summary>
public static class BrushResolver
{
    /// <summary>
    /// The resource with the key as the element sees it, or from the application's resources when
    /// the element is null; null when there is none.
    /// </summary>
    public static object Resolve(string key, FrameworkElement element)
    {
        return element != null ? element.TryFindResource(key) : Application.Current?.TryFindResource(key);
    }
}
