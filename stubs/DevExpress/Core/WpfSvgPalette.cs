// Stand-in for DevExpress WPF: a palette that repaints SVG colours; an entry matches an SVG
// element by its class name or by its colour written as #AARRGGBB.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public class SvgColor
    {
        public string Name { get; set; }
        public Color Value { get; set; }
    }

    public class WpfSvgPalette
    {
        private readonly Dictionary<string, Brush> brushes = new Dictionary<string, Brush>(StringComparer.OrdinalIgnoreCase);

        public List<SvgColor> Colors { get; } = new List<SvgColor>();

        /// <summary>Paints elements whose class or colour is <paramref name="name"/> with <paramref name="brush"/>.</summary>
        public void Add(string name, Brush brush) => brushes[name] = brush;

        internal Brush Find(string className, Color? color)
        {
            foreach (string key in new[] { className, color?.ToString() })
            {
                if (string.IsNullOrEmpty(key))
                    continue;
                if (brushes.TryGetValue(key, out var brush))
                    return brush;
                var entry = Colors.FirstOrDefault(c => string.Equals(c.Name, key, StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                    return new SolidColorBrush(entry.Value);
            }
            return null;
        }

        public override bool Equals(object obj) => obj is WpfSvgPalette other && other.Key() == Key();

        public override int GetHashCode() => Key().GetHashCode();

        private string Key() =>
            string.Join(";", brushes.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)) + "|" +
            string.Join(";", Colors.Select(c => c.Name + "=" + c.Value));
    }
}
