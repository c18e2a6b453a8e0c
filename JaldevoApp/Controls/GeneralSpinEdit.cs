using DevExpress.Xpf.Editors;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The program's number editor.
    /// </summary>
    public class GeneralSpinEdit : SpinEdit
    {
    }
}
