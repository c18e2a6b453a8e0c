/*
 * Names the logo kinds a control can show; JaldevoLogoTypeConverter handles converting values of
 * this type.
 */
using System.ComponentModel;
using System.Windows;

namespace LanvaNo.Controls
{
    [TypeConverter(typeof(JaldevoLogoTypeConverter))]
    public enum JaldevoLogoType
    {
        Text,
        Mail,
        Contact,
        Card,
        Mma,
        Vessel,
        Project,
        Comment,
        Circulation,
        History
    }
}
