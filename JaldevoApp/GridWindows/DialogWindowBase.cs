using System.Windows;

namespace Jaldevo.App.GridWindows
{
    /// <summary>The size that a dialog's content asks for: setting it sizes the window.</summary>
    public static class DialogWindowBase
    {
        public static readonly DependencyProperty ContentSizeProperty = DependencyProperty.RegisterAttached(
            "ContentSize", typeof(Size), typeof(DialogWindowBase), new PropertyMetadata(Size.Empty, OnContentSizeChanged));

        public static Size GetContentSize(DependencyObject d) => (Size)d.GetValue(ContentSizeProperty);

        public static void SetContentSize(DependencyObject d, Size value) => d.SetValue(ContentSizeProperty, value);

        private static void OnContentSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window && e.NewValue is Size size && !size.IsEmpty && size.Width > 0 && size.Height > 0)
            {
                window.Width = size.Width;
                window.Height = size.Height;
            }
        }
    }
}
