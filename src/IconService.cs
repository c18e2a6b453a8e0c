/*
 * Turns file paths into PNG icon bytes taken from the Windows shell, and saves an image given as
 * an http or https link or a base64 data URI to a file the user picks. GetIconBytes asks ShellIcon
 * for the large icon, converts it to PNG and caches the bytes by extension. SaveIconAs runs
 * GetIconSource to split the path into a file name plus either a link or decoded bytes. It then
 * shows a save dialog, fetches the content through GetContent, writes it and opens the target
 * folder. ShellIcon calls SHGetFileInfo under a lock, copies the returned icon and frees the
 * native handle.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

public static class IconService
{
    private static readonly ConcurrentDictionary<string, byte[]> IconCache = new();

    /// <summary>
    /// Returns null when the path has no extension or the shell gives no icon. The cache key is the
    /// lowercased extension, so "a.TXT" and "b.txt" share one entry, and the icon of the first path
    /// seen is reused for every later path with that extension.
    /// </summary>
    public static byte[] GetIconBytes(string path)
    {
        // Path.GetExtension gives null for a null path, and the null-conditional keeps ToLower
        // from throwing, so a null path returns null.
        string extension = Path.GetExtension(path)?.ToLower();
        if (string.IsNullOrEmpty(extension))
        {
            return null;
        }

        if (IconCache.TryGetValue(extension, out byte[] data))
        {
            return data;
        }

        using Icon icon = ShellIcon.GetFileIcon(path, ShellIcon.IconSize.Large, false);
        if (icon == null)
        {
            return null;
        }

        using Bitmap bitmap = icon.ToBitmap();
        using MemoryStream stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        data = stream.ToArray();
        // If another thread stored this extension first, TryAdd keeps that entry, and this call
        // still returns its own bytes.
        IconCache.TryAdd(extension, data);
        return data;
    }

    /// <summary>
    /// Exceptions from GetIconSource reach the caller before any dialog is shown, and nothing is
    /// written unless the dialog returns OK.
    /// </summary>
    public static void SaveIconAs(string path)
    {
        IconSource source = GetIconSource(path);
        string fileName = source.Key;
        string extension = Path.GetExtension(fileName);
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.FileName = fileName;
        saveFileDialog.DefaultExt = extension;
        SaveFileDialog sfd = saveFileDialog;
        if (!string.IsNullOrEmpty(extension))
        {
            // For the extension ".png" the filter becomes "PNG (*.png)|*.png".
            sfd.Filter = extension.Substring(1).ToUpper() + " (*" + extension + ")|*" + extension;
            sfd.FilterIndex = 2;
        }

        if (sfd.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        File.WriteAllBytes(sfd.FileName, GetContent(source));
        Process.Start(new ProcessStartInfo(Path.GetDirectoryName(sfd.FileName)) { UseShellExecute = true });
    }

    private static IconSource GetIconSource(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentException("Path is empty.", nameof(path));
        }

        if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            return new IconSource(GetFileName(uri), uri);
        }

        // A successful match begins at index 0 and covers only the header, so
        // Substring(match.Length) leaves just the base64 payload, and the captured subtype becomes
        // the extension.
        Match match =
            Regex.Match(path, "^data:[^/;]*/(?<extension>[\\w.+-]+);base64,", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
        if (!match.Success)
        {
            throw new ArgumentException("Invalid path string.");
        }

        byte[] fileContent = Convert.FromBase64String(path.Substring(match.Length));
        string extension = match.Groups["extension"].Value.ToLower();
        return new IconSource("file." + extension, fileContent);
    }

    /// <summary>
    /// Percent escapes are decoded before the last path segment is taken. If that segment is empty,
    /// as in a URL ending with "/", or decoding throws, a warning is logged and "received_file" is
    /// used.
    /// </summary>
    private static string GetFileName(Uri uri)
    {
        try
        {
            string fileName = Path.GetFileName(HttpUtility.UrlDecode(uri.AbsolutePath));
            if (!string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
        }
        catch (Exception ex)
        {
            ExceptionHelper.Warning(ex, "Error occurred during get file name from link", "GetFileName");
        }

        return "received_file";
    }

    /// <summary>
    /// Data URIs already carry their bytes. Links are downloaded synchronously, so the caller
    /// blocks until the download ends, and download errors propagate.
    /// </summary>
    private static byte[] GetContent(IconSource source)
    {
        if (source.Uri == null)
        {
            return source.Data;
        }

        using WebClient webClient = new WebClient();
        return webClient.DownloadData(source.Uri);
    }

    /// <summary>
    /// Each constructor sets either the link or the bytes, never both, and GetContent checks Uri to
    /// decide which one to use.
    /// </summary>
    internal sealed class IconSource
    {
        private readonly string key;
        private readonly Uri uri;
        private readonly byte[] data;

        public IconSource(string key, Uri uri)
        {
            this.key = key;
            this.uri = uri;
        }

        public IconSource(string key, byte[] data)
        {
            this.key = key;
            this.data = data;
        }

        public string Key => key;

        public Uri Uri => uri;

        public byte[] Data => data;
    }

    internal static class ShellIcon
    {
        private static readonly object SyncRoot = new object();

        public static Icon GetFileIcon(string path, IconSize size, bool useFileAttributes)
        {
            NativeMethods.ShellFileInfo shInfo = default(NativeMethods.ShellFileInfo);
            // Large size adds nothing since ShgfiLargeIcon is 0.
            uint flags = NativeMethods.ShgfiIcon;
            if (useFileAttributes)
            {
                flags = flags | NativeMethods.ShgfiUseFileAttributes;
            }

            if (size == IconSize.Small)
            {
                flags = flags | NativeMethods.ShgfiSmallIcon;
            }

            lock (SyncRoot)
            {
                NativeMethods.SHGetFileInfo(path, 0U, ref shInfo, (uint) Marshal.SizeOf(shInfo), flags);
            }

            if (shInfo.IconHandle == IntPtr.Zero)
            {
                return null;
            }

            // Clone makes a copy that no longer depends on the shell's handle, so the handle can
            // be destroyed at once; the caller owns and disposes the returned Icon.
            Icon icon = (Icon) Icon.FromHandle(shInfo.IconHandle).Clone();
            NativeIconMethods.DestroyIcon(shInfo.IconHandle);
            return icon;
        }

        public enum IconSize
        {
            Large = 0,
            Small = 1,
        }
    }

    internal static class NativeMethods
    {
        private const int MaxPath = 256;
        public const uint ShgfiIcon = 256u;
        public const uint ShgfiAttributes = 32768u;
        public const uint ShgfiLargeIcon = 0u;
        public const uint ShgfiSmallIcon = 1u;
        public const uint ShgfiUseFileAttributes = 16u;
        public const uint ShgfiTypeName = 128u;

        [DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref ShellFileInfo psfi,
        uint cbSizeFileInfo,
        uint uFlags);

        /// <summary>
        /// The field order and fixed string lengths set Marshal.SizeOf, which is passed as
        /// cbSizeFileInfo, so reordering or resizing the fields changes what the native call
        /// writes.
        /// </summary>
        public struct ShellFileInfo
        {
            private const int MAX_FULLPATH_LENGTH = 80;
            public readonly IntPtr IconHandle;
            private readonly int iIcon;
            private readonly uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            private readonly string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            private readonly string szTypeName;
        }
    }

    private static class NativeIconMethods
    {
        [DllImport("User32.dll", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
