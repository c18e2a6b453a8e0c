// Stand-in for DevExpress WPF: message boxes shown with the WPF MessageBox.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => MessageBox.Show(messageBoxText);

        public static MessageBoxResult Show(string messageBoxText, string caption) => MessageBox.Show(messageBoxText, caption);

        public static MessageBoxResult Show(Window owner, string messageBoxText) =>
            owner == null ? MessageBox.Show(messageBoxText) : MessageBox.Show(owner, messageBoxText);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption) =>
            owner == null ? MessageBox.Show(messageBoxText, caption) : MessageBox.Show(owner, messageBoxText, caption);
    }
}
