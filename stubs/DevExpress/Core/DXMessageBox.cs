// Stand-in for DevExpress WPF: message boxes shown with the WPF MessageBox.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText) =>
            owner == null ? MessageBox.Show(messageBoxText) : MessageBox.Show(owner, messageBoxText);
    }
}
