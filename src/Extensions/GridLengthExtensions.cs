using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Extensions
{
    /// <summary>
    /// Keeps the lengths of grid rows and columns under a key in Layout.json in the profile's
    /// folder (a star length as a proportion, a pixel length as pixels).
    /// </summary>
    public static class GridLengthExtensions
    {
        static string FilePath => Path.Combine(LanvaNo.Core.UserProfile.Active.Folder, "Layout.json");

        static Dictionary<string, GridLength> Read() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, GridLength>>(File.ReadAllText(FilePath)) : new();

        public static void LoadGridLength(this DefinitionBase definition, string key)
        {
            if (!Read().TryGetValue(key, out var length))
                return;
            if (definition is RowDefinition row)
                row.Height = length;
            else if (definition is ColumnDefinition column)
                column.Width = length;
        }

        public static void SaveGridLength(this DefinitionBase definition, string key)
        {
            var lengths = Read();
            lengths[key] = definition is RowDefinition row ? row.Height : ((ColumnDefinition)definition).Width;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(lengths));
        }
    }
}
