using LanvaNo.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;

/// <summary>
/// The images that the program's pages ask for: inline data, the program's resources, or images
/// from the network, which are kept until the server's settings change.
/// </summary>
public partial class PageImageLoader
{
    private static readonly HttpClient http = new HttpClient();
    private readonly ConcurrentDictionary<string, byte[]> networkImages = new ConcurrentDictionary<string, byte[]>();
    private string resourceRoot;

    /// <summary>The resources live in the "Resources" folder of the app's data folder.</summary>
    private void Initialize()
    {
        resourceRoot = Path.Combine(UserProfile.Active.Folder, "Resources") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(resourceRoot);
    }

    /// <summary>New settings may point the pages at other images: the kept ones are dropped.</summary>
    private void LoadResources() => networkImages.Clear();

    private byte[] GetNetworkImage(string url) => networkImages.GetOrAdd(url, address => http.GetByteArrayAsync(address).GetAwaiter().GetResult());
}

/// <summary>A page's request for a resource: the handler sets Result and Handled.</summary>
public class MessageEventArgs : EventArgs
{
    public string Path { get; set; }
    public byte[] Result { get; set; }
    public bool Handled { get; set; }
}
