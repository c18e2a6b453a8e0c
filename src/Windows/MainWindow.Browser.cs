using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using MessageLauncher;

namespace LanvaNo.Windows
{
    /// <summary>The view models that the message view's menus reach through the main window.</summary>
    public partial class MainWindow
    {
        public static MailVM MailVM => ViewModelFactory.GetInstance().MailVM;

        public static ProjectVM Project => ViewModelFactory.GetInstance().ProjectVM;
    }
}
