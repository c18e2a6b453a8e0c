using LanvaNo.Controls.Mail;

namespace LanvaNo.Windows
{
    /// <summary>What the project tab's controls call on the main window.</summary>
    public partial class MainWindow
    {
        /// <summary>The mail menus' preview, from which the custom mail menus are reached.</summary>
        public void ShowCustomizationForm() => new PopupMenuPreviewWindow { Owner = this }.ShowDialog();
    }
}
