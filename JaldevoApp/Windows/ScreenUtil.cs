using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Jaldevo.App.Windows
{
    public static class ScreenUtil
    {
        /// <summary>
        /// A picture of the window's content as PNG bytes. With useWindowDpi the picture has the
        /// pixels of the window's screen; otherwise it is drawn at 96 dpi.
        /// </summary>
        public static async Task<byte[]> TakeWindowScreenshotAsync(Window window, bool useWindowDpi)
        {
            // Lets pending layout and drawing finish first, so the picture shows the window as it is now.
            await window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ContextIdle);

            var dpi = useWindowDpi ? VisualTreeHelper.GetDpi(window) : new DpiScale(1, 1);
            int width = Math.Max(1, (int)Math.Ceiling(window.ActualWidth * dpi.DpiScaleX));
            int height = Math.Max(1, (int)Math.Ceiling(window.ActualHeight * dpi.DpiScaleY));

            var bitmap = new RenderTargetBitmap(width, height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
            bitmap.Render(window);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
