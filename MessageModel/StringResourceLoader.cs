using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The program's strings by numeric id, read from its string table (StringTable.json beside the
/// program: {"id": "text", ...}). This source holds no table, so an absent id reads as its number's text,
/// as an absent language key reads as the key: a name registered under a hidden id stays unique.
/// </summary>
public static class StringResourceLoader
{
    private static readonly Lazy<Dictionary<int, string>> table = new Lazy<Dictionary<int, string>>(() =>
    {
        var path = Path.Combine(AppContext.BaseDirectory, "StringTable.json");
        return File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<int, string>>(File.ReadAllText(path))
            : new Dictionary<int, string>();
    });

    public static string GetString(int id) => table.Value.TryGetValue(id, out var text) ? text : id.ToString();
}
