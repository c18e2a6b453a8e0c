// Stand-in for DevExpress WPF: the inner element of a token editor, listing tokens that can be selected.
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors.Internal
{
    public class TokenEditor : ListBox
    {
        public TokenEditor()
        {
            SelectionMode = SelectionMode.Extended;
        }
    }
}
