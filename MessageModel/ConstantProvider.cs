using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The program's numeric constants by id, read from its constant table (ConstantTable.json beside
/// the program: {"id": number, ...}). This source holds no table, so an absent id gives 0.
/// </summary>
public static class ConstantProvider
{
    private static readonly Lazy<Dictionary<int, double>> table = new Lazy<Dictionary<int, double>>(() =>
    {
        var path = Path.Combine(AppContext.BaseDirectory, "ConstantTable.json");
        return File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<int, double>>(File.ReadAllText(path))
            : new Dictionary<int, double>();
    });

    public static double GetDouble(int id) => table.Value.TryGetValue(id, out var value) ? value : 0;

    public static int GetValue(int id) => (int)GetDouble(id);
}
