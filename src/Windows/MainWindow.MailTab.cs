using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Windows
{
    /// <summary>The main window's members that the mail tab calls.</summary>
    public partial class MainWindow
    {
        /// <summary>The signed-in user, on whose behalf the mail tab's jobs run.</summary>
        public string CSMAccount => viewModel.SignInVM?.UserId;

        public MainMenuControl MenuControl { get; } = new MainMenuControl();
    }

    /// <summary>The main window's menu settings that the tabs change.</summary>
    public class MainMenuControl
    {
        /// <summary>Lays the mail tab out as chosen in the mail list's layout menu.</summary>
        public void UpdateMessageLayoutOption(LayoutOption option) => MessageData.LayoutOption.Value = option;
    }
}
