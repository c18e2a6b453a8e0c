/*
 * Acts as a XAML markup extension that returns its own instance, so a binding can use it directly
 * as a one-way value converter. Two shared SVG palettes recolor opaque black either to white or to
 * black.
 */
using DevExpress.Xpf.Core;
using Jaldevo.Common;
using LanvaNo.Controls;
using System;
using System.Windows.Markup;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Data;

namespace LanvaNo.Windows
{
    public partial class MainToolbarSvgIconSource : MarkupExtension, IValueConverter
    {
        public string ImageName { get; set; }

        private static readonly WpfSvgPalette blackToWhiteColorPalette;

        private static readonly WpfSvgPalette blackToBlackColorPalette;

        /// <summary>
        /// Both palettes are built once, before the type is first used, and each holds a single
        /// entry keyed on the opaque black color string.
        /// </summary>
        static MainToolbarSvgIconSource()
        {
            WpfSvgPalette whitePalette = new WpfSvgPalette();
            whitePalette.Add("#FF000000", Brushes.White);
            blackToWhiteColorPalette = whitePalette;

            WpfSvgPalette blackPalette = new WpfSvgPalette();
            blackPalette.Add("#FF000000", Brushes.Black);
            blackToBlackColorPalette = blackPalette;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only, so binding a value back to the source throws.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
