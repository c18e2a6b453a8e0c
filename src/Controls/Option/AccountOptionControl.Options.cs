using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System.Threading.Tasks;

namespace LanvaNo.Controls.Option
{
    /// <summary>The account page's migrations of an account.</summary>
    public partial class AccountOptionControl
    {
        /// <summary>Graph's sign-in can't be reached from this program (its stand-in refuses), so the page says so.</summary>
        private Task MigrateToGraph(MailAccountVM accountVM)
        {
            CommonMessageBox.Exclamation(this, "MSG_MIGRATE_UNAVAILABLE");
            return Task.CompletedTask;
        }

        /// <summary>The register window signs the account in to IMAP servers under the same id; the account then takes that sign-in.</summary>
        private async Task MigrateToIMAP(MailAccountVM accountVM)
        {
            var registerWindow = new MailAccountRegisterWindow(accountVM.MailAccount) { Owner = WindowEx.GetFromChild(this) };
            if (registerWindow.ShowDialog() == true && registerWindow.MailAccount != null)
                await viewModel.ReauthenticateMailAccount(registerWindow.MailAccount);
        }
    }
}
