// Stand-in for DevExpress WPF: plain visual elements (a border and a button chrome) that the
// program only tests for by type.
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class DXBorder : Border { }

    /// <summary>The border drawn around a button's content.</summary>
    public class ButtonChrome : Border { }
}
