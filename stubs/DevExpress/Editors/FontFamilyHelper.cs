// Stand-in for DevExpress WPF: the names of the fonts installed on the machine.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.XtraRichEdit.Fonts
{
    public static class FontFamilyHelper
    {
        public static IEnumerable<string> GetFontNames() =>
            System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.Source).Distinct().OrderBy(n => n).ToList();
    }
}
