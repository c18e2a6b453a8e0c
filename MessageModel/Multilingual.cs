using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The program's texts by key in the user's language, read from its language table
/// (Multilingual.json beside the program: {"key": "text", ...}). This source holds no table, so an
/// absent key gives the key itself.
/// </summary>
public static class Multilingual
{
    private static readonly Lazy<Dictionary<string, string>> table = new Lazy<Dictionary<string, string>>(() =>
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Multilingual.json");
        return File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();
    });

    public static string GetMLACode(string key) => key != null && table.Value.TryGetValue(key, out var text) ? text : key;

    /// <summary>The text of this key in the user's language.</summary>
    public static string T(this string key) => GetMLACode(key);
}
