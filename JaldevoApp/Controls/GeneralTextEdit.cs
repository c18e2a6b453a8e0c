using DevExpress.Xpf.Editors;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The program's one-line text editor.
    /// </summary>
    public class GeneralTextEdit : TextEdit
    {
    }
}
