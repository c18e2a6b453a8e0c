using System;
using System.Windows;

namespace Jaldevo.Core.Common
{
    public static class CommonExtensionMethods
    {
        /// <summary>Rounds a length in device-independent units to whole device pixels of that DPI, given back in units.</summary>
        public static int RoundDoubleAsInt(double value, DpiScale dpi)
            => (int)Math.Round(Math.Round(value * dpi.DpiScaleX) / dpi.DpiScaleX);
    }
}
