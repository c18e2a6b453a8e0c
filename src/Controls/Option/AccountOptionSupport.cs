using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Option
{
    /// <summary>The account page's window: the options window that holds it, which opens the register window.</summary>
    internal static class WindowEx
    {
        public static Window GetFromChild(DependencyObject child) => Window.GetWindow(child);

        /// <summary>Registers a new account through the register window and shows it on the page.</summary>
        public static async Task CreateAccountAsync(this Window owner, OptionVM viewModel)
        {
            var registerWindow = new MailAccountRegisterWindow { Owner = owner };
            if (registerWindow.ShowDialog() != true || registerWindow.MailAccount == null)
                return;

            await viewModel.MailVM.AddAccountAndApplyMmaAsync(registerWindow.MailAccount, detectProtocol: true);
            await viewModel.LoadMailAccountOption();
        }

        /// <summary>The account signed in again through the register window, or null when the window was cancelled.</summary>
        public static MailAccount GetMailAccount(this Window owner, OptionAccountViewItem item)
        {
            if (item == null)
                return null;

            var registerWindow = new MailAccountRegisterWindow(item.AccountVM.MailAccount) { Owner = owner };
            return registerWindow.ShowDialog() == true ? registerWindow.MailAccount : null;
        }
    }

    /// <summary>The account page's message boxes; a text is given by its key in the program's resources or language table.</summary>
    internal static class CommonMessageBox
    {
        public static void Exclamation(DependencyObject child, string key)
            => Show(child, key, MessageBoxButton.OK, MessageBoxImage.Exclamation);

        public static bool YesNo(DependencyObject child, string key)
            => Show(child, key, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

        private static MessageBoxResult Show(DependencyObject child, string key, MessageBoxButton button, MessageBoxImage image)
        {
            var text = Properties.Resources.ResourceManager.GetString(key) ?? Multilingual.GetMLACode(key);
            var owner = Window.GetWindow(child);
            return owner == null ? MessageBox.Show(text, "", button, image) : MessageBox.Show(owner, text, "", button, image);
        }
    }
}
