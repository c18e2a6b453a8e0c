// Stand-in for DevExpress WPF: an Image that can show an SVG (SvgImageSource), painted with
// Foreground where the SVG gives no colour; an unselected image is drawn faded.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Core
{
    public class DXImage : Image
    {
        public static readonly DependencyProperty SvgImageSourceProperty = DependencyProperty.Register(
            nameof(SvgImageSource), typeof(Uri), typeof(DXImage), new PropertyMetadata(null, OnSvgChanged));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            nameof(Foreground), typeof(Brush), typeof(DXImage), new PropertyMetadata(null, OnSvgChanged));

        public static readonly DependencyProperty UseHandCursorProperty = DependencyProperty.Register(
            nameof(UseHandCursor), typeof(bool), typeof(DXImage),
            new PropertyMetadata(false, (d, e) => ((DXImage)d).Cursor = (bool)e.NewValue ? Cursors.Hand : null));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(DXImage),
            new PropertyMetadata(true, (d, e) => ((DXImage)d).Opacity = (bool)e.NewValue ? 1.0 : 0.35));

        public Uri SvgImageSource
        {
            get => (Uri)GetValue(SvgImageSourceProperty);
            set => SetValue(SvgImageSourceProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public bool UseHandCursor
        {
            get => (bool)GetValue(UseHandCursorProperty);
            set => SetValue(UseHandCursorProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private static void OnSvgChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (DXImage)d;
            if (image.SvgImageSource != null)
                image.Source = ImageHelper.CreateImageFromSvgPath(image.SvgImageSource, null, null, null, null, image.Foreground, true, true);
        }
    }

    /// <summary>{dx:SvgImageSource Uri=...}: the SVG's address for a Uri property, else the rendered image.</summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class SvgImageSourceExtension : MarkupExtension
    {
        public Uri Uri { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // A Uri-typed target gets the bare address in this stub, where DevExpress's
            // SvgImageSource extension gives an image source rendered from the SVG.
            if (target?.TargetProperty is DependencyProperty dp && dp.PropertyType == typeof(Uri))
                return Uri;
            return ImageHelper.CreateImageFromSvgPath(Uri, null, null, null, null, null, true, true);
        }
    }
}
