using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanvaNo.MessageCore.Tools
{
    /// <summary>
    /// Loads pictures built into the program.
    /// </summary>
    public static class Imager
    {
        /// <summary>
        /// The picture named <paramref name="fileName"/> (for example "JaldevoLogoText.png") among
        /// the program's WPF resources, in whatever folder it was built from; null when the program
        /// holds no picture of that name.
        /// </summary>
        public static ImageSource GetImageByAssembley(string fileName)
        {
            var assembly = typeof(Imager).Assembly;
            var assemblyName = assembly.GetName().Name;
            using var stream = assembly.GetManifestResourceStream(assemblyName + ".g.resources");
            if (stream == null)
                return null;

            string key;
            using (var reader = new ResourceReader(stream))
            {
                key = reader.Cast<DictionaryEntry>()
                    .Select(entry => (string)entry.Key)
                    .FirstOrDefault(k => string.Equals(Path.GetFileName(k), fileName, StringComparison.OrdinalIgnoreCase));
            }
            if (key == null)
                return null;

            var image = new BitmapImage(new Uri($"pack://application:,,,/{assemblyName};component/{key}"));
            image.Freeze();
            return image;
        }
    }
}
