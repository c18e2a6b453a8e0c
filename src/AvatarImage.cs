/*
 * Resolves an avatar image for a mail account and caches downloaded images per domain, both in
 * memory and in local files. GetAccountAvatarAsync first handles group mailboxes and a few fixed
 * domains that map to resource paths. Otherwise it derives a sanitized domain key, and the
 * per-domain cache runs LoadDomainAvatarAsync once per key; that method reads the local file or
 * downloads, decodes and saves the bytes. If that yields null, the account type picks a path, and
 * the shared Placeholder is the last fallback. Path-built instances leave decoding to ImageLoader,
 * while byte-built instances hold a frozen bitmap and a base64 PNG data URI.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanvaNo.Core;
using LanvaNo.Types.Mail;

/// <summary>邮箱账户头像 —— 按邮箱域名获取头像并缓存（内存 + 本地文件）.</summary>
internal sealed class AvatarImage
{
    /// <summary>默认头像（没有找到其他头像时使用）.</summary>
    public static readonly AvatarImage Placeholder;

    /// <summary>HTTP 客户端（共享实例）.</summary>
    private static readonly HttpClient client;

    /// <summary>按域名缓存头像实例.</summary>
    private static readonly ConcurrentDictionary<String, Lazy<Task<AvatarImage>>> cacheByDomain;

    /// <summary>头像图片路径（按路径构造时）.</summary>
    private readonly String sourcePath;

    /// <summary>已解码的头像图片（按字节构造时）.</summary>
    private readonly BitmapSource image;

    /// <summary>
    /// Set by both constructors: either a resource prefix plus the path, or a resource prefix plus
    /// base64 of the re-encoded PNG.
    /// </summary>
    private readonly String dataUri;

    /// <summary>头像的 URI 文本.</summary>
    public String DataUri => dataUri;

    private AvatarImage(String path)
    {
        sourcePath = path;
        // Nothing is loaded here, so image stays null and GetImageSource falls back to sourcePath.
        dataUri = StringResourceLoader.GetString(13245) + path;
    }

    private AvatarImage(Byte[] imageData)
    {
        BitmapImage bitmapImage;
        using (var stream = new MemoryStream(imageData))
        {
            bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the bitmap stays usable after the
            // MemoryStream is disposed at the end of this using block.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            // Freezing makes the bitmap read-only and usable from other threads; this matters
            // because LoadDomainAvatarAsync runs inside Task.Run.
            bitmapImage.Freeze();
            image = bitmapImage;
        }
        // Whatever format the downloaded or cached bytes had, they are re-encoded as PNG, so the
        // data URI carries PNG data.
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using (var stream = new MemoryStream())
        {
            encoder.Save(stream);
            dataUri = StringResourceLoader.GetString(16117) + Convert.ToBase64String(stream.ToArray());
        }
    }

    /// <summary>取得用于显示的图片.</summary>
    ///<returns>An ImageSource.</returns>
    public ImageSource GetImageSource()
    {
        // Byte-built instances return their stored bitmap; path-built ones call ImageLoader on
        // every call, since nothing is kept.
        ImageSource source = image;
        if (source == null)
        {
            source = ImageLoader.GetImage(sourcePath);
        }
        return source;
    }

    /// <summary>取得邮箱账户的头像.</summary>
    ///<param name="account">An account</param>
    ///<returns>A Task to compute "AvatarImage".</returns>
    public static async Task<AvatarImage> GetAccountAvatarAsync(MailAccount account)
    {
        // Checks run in order and the first match wins: group mailbox, fixed domains, per-domain
        // download, then account type.
        if (account.IsGroupMailBox())
        {
            return new AvatarImage(StringResourceLoader.GetString(12453));
        }
        // Null when the address has no DNS-style host, which skips the download step entirely.
        var domain = GetDomainKey(account.EmailAddress);
        if (domain == StringResourceLoader.GetString(12437))
        {
            return new AvatarImage(StringResourceLoader.GetString(12375));
        }
        if (domain == StringResourceLoader.GetString(12428) || domain == StringResourceLoader.GetString(12408))
        {
            return new AvatarImage(StringResourceLoader.GetString(12353));
        }
        if (domain == StringResourceLoader.GetString(12388))
        {
            return new AvatarImage(StringResourceLoader.GetString(12365));
        }
        if (domain == StringResourceLoader.GetString(12399))
        {
            return new AvatarImage(StringResourceLoader.GetString(12344));
        }
        if (domain != null)
        {
            // Lazy makes the factory run once per key even when GetOrAdd races, so concurrent
            // callers for one domain share a single Task. A failed load completes with null and
            // that Task stays in the dictionary, so the domain is not retried while the process
            // runs.
            var avatar = await cacheByDomain.GetOrAdd(domain, key => new Lazy<Task<AvatarImage>>(() => Task.Run(() => LoadDomainAvatarAsync(key)))).Value.ConfigureAwait(false);
            if (avatar != null)
            {
                return avatar;
            }
        }
        // Reached when the domain key is null or the load returned null.
        switch (account.Type)
        {
            case MailAccountType.Gmail:
                return new AvatarImage(StringResourceLoader.GetString(12375));
            case MailAccountType.Exchange:
                return new AvatarImage(StringResourceLoader.GetString(12324));
            case MailAccountType.Outlook:
                return new AvatarImage(StringResourceLoader.GetString(12353));
            default:
                return Placeholder;
        }
    }

    /// <summary>对不是域名的地址（如 IP 地址）不尝试联网获取头像.</summary>
    ///<param name="email">The email</param>
    ///<returns>The domain key, or null.</returns>
    private static String GetDomainKey(String email)
    {
        try
        {
            var host = new IdnMapping().GetAscii(GetEmailHost(email));
            // IPv4 and IPv6 literals and unknown host forms fall through to null.
            var hostType = Uri.CheckHostName(host);
            if (hostType == UriHostNameType.Basic || hostType == UriHostNameType.Dns)
            {
                // The sanitized host serves both as the cache key and as the file name.
                return LanvaNo.Windows.Card.FileNameSanitizer.Sanitize(host);
            }
        }
        catch (ArgumentException ex)
        {
            ErrorLog.Logger.Error(ex, StringResourceLoader.GetString(15973) + " " + StringResourceLoader.GetString(15601));
        }
        return null;
    }

    /// <summary>The host part of an address (after its last '@'), or null for no address.</summary>
    private static String GetEmailHost(String email) => email?.Substring(email.LastIndexOf('@') + 1);

    /// <summary>先读本地缓存文件，没有就下载并保存.</summary>
    ///<param name="domain">The domain</param>
    ///<returns>A Task to compute "AvatarImage".</returns>
    private static async Task<AvatarImage> LoadDomainAvatarAsync(String domain)
    {
        try
        {
            var filePath = Path.Combine(LanvaNo.Windows.Mma.Folder.Local, StringResourceLoader.GetString(14073), StringResourceLoader.GetString(14049), domain + StringResourceLoader.GetString(14042));
            var cached = ReadCachedAvatar(filePath);
            if (cached != null)
            {
                return cached;
            }
            // Network errors, timeouts and non-success status codes throw here and are caught
            // below, which turns them into null.
            var imageData = await client.GetByteArrayAsync(GetAvatarUrl(domain)).ConfigureAwait(false);
            // Decoding before saving means bytes that cannot be decoded throw here and never reach
            // the disk cache.
            var avatar = new AvatarImage(imageData);
            SaveAvatarFile(filePath, imageData);
            return avatar;
        }
        catch (Exception ex)
        {
            ErrorLog.Logger.Error(ex, StringResourceLoader.GetString(14010) + " " + StringResourceLoader.GetString(13923));
            return null;
        }
    }

    /// <summary>读取本地缓存的头像文件.</summary>
    ///<param name="filePath">The file path</param>
    ///<returns>An AvatarImage, or null.</returns>
    private static AvatarImage ReadCachedAvatar(String filePath)
    {
        try
        {
            // Zero-length files are ignored, so an empty file leads to a fresh download; a file
            // that fails to decode is logged and treated as missing.
            if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
            {
                return new AvatarImage(File.ReadAllBytes(filePath));
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Logger.Error(ex, StringResourceLoader.GetString(15439) + " " + StringResourceLoader.GetString(2190));
        }
        return null;
    }

    /// <summary>先写临时文件，再替换到目标路径.</summary>
    private static void SaveAvatarFile(String path, Byte[] imageData)
    {
        // The GUID gives each save its own temporary file, so concurrent saves do not write into
        // the same one.
        var tempPath = path + StringResourceLoader.GetString(2527) + Guid.NewGuid().ToString(StringResourceLoader.GetString(2457)) + StringResourceLoader.GetString(2459);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(tempPath, imageData);
            // File.Replace swaps in the new content over an existing file; File.Move handles the
            // first save.
            if (File.Exists(path))
            {
                File.Replace(tempPath, path, null);
            }
            else
            {
                File.Move(tempPath, path);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Logger.Error(ex, StringResourceLoader.GetString(2432) + " " + StringResourceLoader.GetString(2377));
            // Removes the temporary file so that a failed save leaves nothing behind.
            File.Delete(tempPath);
        }
    }

    /// <summary>取得域名对应的头像下载地址.</summary>
    private static String GetAvatarUrl(String domain)
    {
        // Two specific domains map to fixed URLs; every other domain is placed between a resource
        // prefix and a suffix.
        if (domain == StringResourceLoader.GetString(2360))
        {
            return StringResourceLoader.GetString(3839);
        }
        if (domain == StringResourceLoader.GetString(3827))
        {
            return StringResourceLoader.GetString(3788);
        }
        return StringResourceLoader.GetString(3757) + domain + StringResourceLoader.GetString(3734);
    }

    /// <summary>
    /// Runs before any static member is used, so Placeholder, cacheByDomain and client exist before
    /// GetAccountAvatarAsync reads them.
    /// </summary>
    static AvatarImage()
    {
        Placeholder = new AvatarImage(StringResourceLoader.GetString(3692));
        // Case-insensitive keys make "Example.com" and "example.com" share one cache entry.
        cacheByDomain = new ConcurrentDictionary<String, Lazy<Task<AvatarImage>>>(StringComparer.OrdinalIgnoreCase);
        var httpClient = new HttpClient();
        // The timeout in seconds comes from a configured constant; when it expires, the request
        // throws and LoadDomainAvatarAsync returns null.
        httpClient.Timeout = TimeSpan.FromSeconds(ConstantProvider.GetDouble(12));
        client = httpClient;
    }
}
