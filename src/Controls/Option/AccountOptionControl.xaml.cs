/*
 * Code-behind for the account options panel: each handler reads the OptionVM held in DataContext
 * and its SelectedAccount, then either hands the work to the view model or account view model, or
 * opens a modal window owned by the window that contains this control. Removing, migrating and
 * compacting check a precondition or ask for confirmation first, and show a keyed message box when
 * the check fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using System;
using System.IO;
using System.Net.Mail;




namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// AccountOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AccountOptionControl : UserControl
    {
        /// <summary>
        /// The DataContext is cast on every access, so the handlers below fail if the DataContext
        /// is not an OptionVM.
        /// </summary>
        private OptionVM viewModel => (OptionVM)DataContext;

        public AccountOptionControl()
        {
            InitializeComponent();
        }
        #region "버튼"

        private async void BtnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            await WindowEx.GetFromChild(this).CreateAccountAsync(viewModel);
        }

             
        private async void BtnRemoveAccount_Click(object sender, RoutedEventArgs e)
        {
            // The pattern rejects both an empty selection and an item of any other type.
            if (AccountListBox.SelectedItem is not OptionAccountViewItem item)
            {
                CommonMessageBox.Exclamation(this, "MSG_0070");
                return;
            }

            if (CommonMessageBox.YesNo(this, "DELETE_0003") == false) return;

            await viewModel.DeleteAccountAsync(item);
        }

        private void BtnSelectMailFilePath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            // CheckFileExists is off, so the user may pick a name for a file that does not exist
            // yet.
            dialog.CheckFileExists = false;
            dialog.Filter = "All files (*.*)|*.*";

            var mailFilePath = viewModel.SelectedAccount.MailFilePath;
            // When a path is already set, the dialog opens in that file's folder with its name
            // filled in. For an empty path the dialog keeps its defaults.
            if (string.IsNullOrEmpty(mailFilePath) == false)
            {
                dialog.InitialDirectory = Path.GetDirectoryName(mailFilePath);
                dialog.FileName = Path.GetFileName(mailFilePath);
            }

            // Only OK writes the path back; cancelling leaves the account unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                viewModel.SelectedAccount.MailFilePath = dialog.FileName;
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is BaseEdit edit == false)
                return;

            if (e.Key == Key.Enter)
            {
                // Enter moves focus to the next field, and marking the key handled stops the
                // editor from processing Enter any further.
                edit.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }
        #endregion

        private async void SbReauthentication_Click(object sender, RoutedEventArgs e)
        {
            MailAccount account = WindowEx.GetFromChild(this).GetMailAccount(viewModel.SelectedAccount);
            // A null account means there is nothing to reauthenticate, so the handler returns
            // without a message.
            if (account == null) return;

            await viewModel.ReauthenticateMailAccount(account);
        }

        private void SbCustomSSLOption_Click(object sender, RoutedEventArgs e)
        {
            CustomMailAccountOptionWindow customMailAccountOptionWindow =
                new CustomMailAccountOptionWindow(viewModel.SelectedAccount);
            
            // The owner keeps the modal dialog tied to this control's window.
            customMailAccountOptionWindow.Owner = WindowEx.GetFromChild(this);
            customMailAccountOptionWindow.ShowDialog();
        }

        private void ConnectionTest_Click(object sender, RoutedEventArgs e)
        {
            ImapConnectionTestWindow imapConnectionTestWindow = new ImapConnectionTestWindow(viewModel.SelectedAccount);

            imapConnectionTestWindow.Owner = WindowEx.GetFromChild(this);
            imapConnectionTestWindow.ShowDialog();
        }

        private async void BtnMigrateToGraph_Click(object sender, RoutedEventArgs e)
        {
            var account = viewModel.SelectedAccount;
            // Migration is refused while the account's state makes it non-editable.
            if (account.IsEditable(account.AccountVM.State) == false)
            {
                CommonMessageBox.Exclamation(this, "MSG_MIGRATE_UNAVAILABLE");
                return;
            }

            MailAccountVM accountVM = account.AccountVM;
            try
            {
                // Graph migration wins when both flags are set. When neither is set, nothing
                // migrates but the refresh still runs.
                if (accountVM.CanMigrateToGraph)
                    await this.MigrateToGraph(accountVM);
                else if (accountVM.CanMigrateToImap)
                    await this.MigrateToIMAP(accountVM);
            }
            finally
            {
                // The refresh runs even when a migration throws. The exception then leaves this
                // async void handler unhandled.
                viewModel.RefreshAccount(accountVM);
            }
        }

        private async void CompactionButton_Click(object sender, RoutedEventArgs e)
        {
            var account = viewModel.SelectedAccount;
            if (account.IsEditable(account.AccountVM.State) == false)
            {
                CommonMessageBox.Exclamation(this, "MSG_COMPACTION_UNAVAILABLE");
                return;
            }

            if (sender is not SimpleButton button) return;

            if (CommonMessageBox.YesNo(this, "CONFIRM_COMPACTION") == false) return;

            // The button stays disabled while compaction runs so it cannot be started twice, and
            // the finally block re-enables it even on failure.
            button.IsEnabled = false;
            try
            {
                var accountVM = viewModel.SelectedAccount.AccountVM;
                await accountVM.AccountCompaction();
            }
            finally
            {
                button.IsEnabled = true;
            }
        }

        private void SePollingInterval_Validate(object sender, ValidationEventArgs e)
        {
            // This is an unboxing cast, so e.Value must hold a boxed uint. The handler only marks
            // the value invalid and never sets it back to valid.
            if (viewModel.ValidatePollingInterval((uint)e.Value) == false)
                e.IsValid = false;
        }
    }
}
