/*
 * Serves image bytes for requested paths through one shared instance. Resource_Requested passes
 * the request path to GetPasImage, which picks a source by the path's prefix, stores the bytes in
 * the event and marks it handled. Start must run before use: it initializes, reloads resources
 * each time settings arrive, and sets ResourcePath. A resource that cannot be found gives an empty
 * array rather than null.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using Jaldevo.App;

public partial class PageImageLoader
{
    #region Properties
    public string ResourcePath { get; private set; }
    #endregion
    #region Constructors
    /// <summary>
    /// Created eagerly with the type; the private constructor leaves GetInstance as the only way to
    /// reach it.
    /// </summary>
    private static readonly PageImageLoader instance = new PageImageLoader();
    public static PageImageLoader GetInstance()
    {
        return instance;
    }
    private PageImageLoader() { }
    #endregion
    #region Methods
    public void Start()
    {
        Initialize();
        SettingsManager.Setting.SettingsReceived += Setting_SettingsReceived;
        ResourcePath = resourceRoot + StringResourceLoader.GetString(21620);
    }
    private void Setting_SettingsReceived(object sender, bool loadScript)
    {
        LoadResources();
    }
    private void Resource_Requested(object sender, MessageEventArgs e)
    {
        string path = e.Path;
        e.Result = GetPasImage(path);
        e.Handled = true;
    }
    private byte[] GetImage(string relativePath)
    {
        byte[] result = Array.Empty<byte>();
        // The relative path is appended to a fixed prefix to form an absolute URI; if
        // GetResourceStream returns null, the empty array is returned.
        var streamResourceInfo = Application.GetResourceStream(new Uri(StringResourceLoader.GetString(21515) + relativePath, UriKind.Absolute));
        if (streamResourceInfo is not null)
        {
            using var stream = new MemoryStream();
            streamResourceInfo.Stream.CopyTo(stream);
            result = stream.ToArray();
        }
        return result;
    }
    private byte[] GetEmbededImage(string name)
    {
        byte[] result = Array.Empty<byte>();
        // Slashes become dots to match manifest resource names, e.g. "icons/a.png" becomes
        // "Jaldevo.App.Resources.icons.a.png".
        using var resourceStream = this.GetType().Assembly.GetManifestResourceStream($"Jaldevo.App.Resources.{name.Replace("/", ".")}");
        if (resourceStream is not null)
        {
            result = new byte[resourceStream.Length];
            // The buffer is sized from the stream's Length and passed to a single Read call.
            resourceStream.Read(result, 0, result.Length);
        }
        return result;
    }
    private byte[] GetImageFromBase64(string base64)
    {
        // Keeps only the text after the last comma, so "data:image/png;base64,<payload>" yields
        // "<payload>"; input without a comma is decoded whole.
        var dataString = base64.Split(',').LastOrDefault();
        if (dataString is not null)
            return Convert.FromBase64String(dataString);

        return Array.Empty<byte>();
    }
    private byte[] GetPasImage(string imagePath)
    {
        // Data URIs are tested first; "https" also starts with "http", so both schemes reach
        // GetNetworkImage, and any other path is treated as a relative resource path.
        if (imagePath.StartsWith("data:image/"))
            return GetImageFromBase64(imagePath);

        if (imagePath.StartsWith("http"))
            return GetNetworkImage(imagePath);

        return GetImage(imagePath);
    }
    #endregion
}
