/*
 * Converts a value to JaldevoLogoType: a string naming a defined member becomes that member, and
 * anything else, including null or non-string values, becomes Text.
 */
using System;
using System.ComponentModel;

namespace LanvaNo.Controls
{
    public class JaldevoLogoTypeConverter : EnumConverter
    {
        public JaldevoLogoTypeConverter() : base(typeof(JaldevoLogoType))
        {
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Names match case-sensitively, so "text" or a numeric string such as "1" falls back
            // to Text.
            if (value is string s && Enum.IsDefined(typeof(JaldevoLogoType), s))
            {
                return Enum.Parse(typeof(JaldevoLogoType), s);
            }
            else
                return JaldevoLogoType.Text;
        }
    }

}
