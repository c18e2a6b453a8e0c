namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The program's date editor.
    /// </summary>
    public class DateEdit : DevExpress.Xpf.Editors.DateEdit
    {
    }
}
