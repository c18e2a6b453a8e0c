using System.Windows;

namespace LanvaNo.Windows
{
    public partial class ServerInformationWindow
    {
        public void SetOwnerWindowHandle(Window owner) => Owner = owner;

        /// <summary>Shows the window as a dialog, or brings it forward when it is shown already.</summary>
        public void ShowModal()
        {
            if (IsVisible)
                Activate();
            else
                ShowDialog();
        }
    }
}
