/*
 * Handles the Outlook part of the mail account registration window. It shows the Outlook tab and
 * requests a token only when the view model uses IMAP, and it saves a manually entered account
 * through the view model's check-and-save step.
 */
using Jaldevo.App.Windows;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailAccountRegisterWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailAccountRegisterWindow : BaseWindow
    {
        private async Task ShowOutlookTabAsync(string email)
        {
            this.TabControl.SelectedItem = this.TiOutlook;
            this.teOutlookEmail.EditValue = email;

            FocusManager.SetFocusedElement(this, this.teOutlookEmail);
            if (!viewModel.IsImapProtocol)
            {
                return;
            }
            await this.RequestOutlookTokenAsync();
        }

        private async void btRenewAuthOutlookClick(object sender, RoutedEventArgs e)
        {
            // Passing null leaves the Outlook email box empty before the renewed token request.
            await this.ShowOutlookTabAsync(null);
        }

        private async void btManualSyncClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.teManualDetailEmail.Text))
                return;

            // Stored lowercased, so "User@Mail" and "user@mail" save the same value.
            viewModel.MailAccount.EmailAccount = this.teManualDetailEmail.Text?.ToLower();

            await this.viewModel.SettingCheckAndSaveAsync();
        }
    }
}
