/*
 * Small URI helpers; HasPackScheme compares a URI's scheme with the pack scheme, ignoring case.
 */
using System;
using System.IO.Packaging;

public static class UriHelpers
{
    public static string Resolve(string path, string value)
    {
        return value;
    }
    public static bool HasPackScheme(Uri uri)
    {
        return string.Equals(uri.Scheme, PackUriHelper.UriSchemePack, StringComparison.OrdinalIgnoreCase);
    }
}
