using Jaldevo.App.Dialogs;
using LanvaNo.Dialogs.Alert;

namespace LanvaNo.Windows.Project
{
    public partial class CopyToProjectWindow
    {
        /// <summary>Tells the user something over this window.</summary>
        private void Alert(string message) => MessageAlert.ShowMessage(message, this, MessageDialogType.Error);
    }
}
