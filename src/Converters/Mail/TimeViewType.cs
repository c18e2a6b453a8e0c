using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaNo.Converters.Mail
{
    /// <summary>Which part of a schedule mark a converter gives: its text, its text colour or its background.</summary>
    public enum TimeViewType
    {
        Plum,
        Font,
        Background,
    }
}
