// Stand-in for DevExpress WPF: the popup window of a popup editor and the content control inside it.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Editors.Popups
{
    public class EditorPopupBase : Popup { }

    public class EditorPopupControl : ContentControl { }
}
