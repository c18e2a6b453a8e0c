/*
 * Shows a memo editor at the given window position, starting from the passed text; Memo reads the
 * editor's current text on each access, so the caller checks the dialog result first.
 */
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using System.Windows;

namespace LanvaNo.Dialogs;

public partial class MemoDialog : BaseWindow
{
    public string Memo => TeMemo.GetText();

    public MemoDialog(WindowPosition position, string memo)
    {
        InitializeComponent();

        TeMemo.SetText(memo);

        TeMemo.FocusSave();
        position.SetAbsolutePosition(this);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
