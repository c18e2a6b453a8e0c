/*
 * Handles keyboard and click input for the account-type pages of the mail account registration
 * window. Each path selects the matching tab and then focuses an editor or starts a connection or
 * authorization through the view model. Enter opens a closed combo box popup, moves focus to OK
 * from the last manual fields, or starts an Exchange or Outlook connection from its email editor.
 * The async void handlers only forward to Task-returning methods. The OAuth flow shares the
 * authorizationCancellation token with the rest of the class.
 */
using DevExpress.Xpf.Editors;
using Jaldevo.App.Windows;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail;

/// <summary>
/// Окно добавления учетной записи почты
/// </summary>
public partial class MailAccountRegisterWindow : BaseWindow
{
    private async void ComboBoxEdit_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (sender is ComboBoxEdit comboBoxEdit)
            {
                if (comboBoxEdit.IsPopupOpen == false)
                {
                    comboBoxEdit.ShowPopup();

                    e.Handled = true;
                }
            }
            else if (sender == pbeManualSimplePassword || sender == seManualOutgoingPort)
            {
                btnOk.Focus();

                e.Handled = true;
            }
            else if (sender == teExchangeEmail)
            {
                e.Handled = true;

                await ConnectExchangeAsync();
            }
            else if (sender == teOutlookEmail)
            {
                e.Handled = true;

                await ConnectOutlookAsync();
            }
            else
            {
                // Any other sender gets the cancel processing, and the Enter key is marked handled
                // so it does nothing else.
                TextEditCancelProcess(sender);
                e.Handled = true;
            }
        }
        else if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
        {
            if (sender == pbeManualSimplePassword || sender == seManualOutgoingPort)
            {
                btnOk.Focus();

                e.Handled = true;
            }
        }
    }

    private async void ExchangeAccountTpi_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Passing null clears the Exchange email editor, because that method copies its argument
        // into the editor's text.
        await ExchangeAccountTpi_MouseLeftButtonUpAsync(null);
    }

    private async void btnReloadAuthorizationGateway_Click(object sender, EventArgs e)
    {
        await TpiAuthenticator_MouseLeftButtonUpAsync(null);
    }

    private async void ImapAccountTpi_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        await ImapAccountTpi_MouseLeftButtonUpAsync();
    }

    private async Task TpiAuthenticator_MouseLeftButtonUpAsync(string email)
    {
        try
        {
            TabControl.SelectedItem = TiOauth;

            await viewModel.AuthorizeAsync(email, authorizationCancellation.Token);

            if (!HasAuthorizationError)
            {
                CompleteAuthorization();
            }
        }
        catch (OperationCanceledException)
        {
            // A cancellation that did not come from authorizationCancellation closes the window,
            // while a cancellation requested through that source leaves the window open.
            if (!authorizationCancellation.IsCancellationRequested)
            {
                Close();
            }
        }
    }

    private async Task ImapAccountTpi_MouseLeftButtonUpAsync()
    {
        TabControl.SelectedItem = TiManual;

        await viewModel.LoadImapSettingsAsync();

        // After the IMAP settings load, focus goes to the email editor if no email is known,
        // otherwise straight to the password.
        switch (string.IsNullOrEmpty(viewModel.ManualAccount.Email))
        {
            case true:
                FocusEditor(teManualSimpleEmail);
                break;

            case false:
                FocusEditor(pbeManualSimplePassword);
                break;
        }
    }

    private async Task Ms365TpiAuthenticator_MouseLeftButtonUpAsync()
    {
        // State is reset before the group tab is shown, so a new Microsoft 365 connection does not
        // reuse earlier results.
        viewModel.ResetState();

        TabControl.SelectedItem = TiMs365Group;

        spGroupMailboxSelection.IsEnabled = true;

        await ConnectMs365Async();
    }

    private async Task ExchangeAccountTpi_MouseLeftButtonUpAsync(string email)
    {
        TabControl.SelectedItem = TiExchange;

        teExchangeEmail.Text = email;

        FocusEditor(teExchangeEmail);

        // The connection starts automatically only when the view model already holds mail
        // settings; otherwise the user enters the email first.
        if (viewModel.HasMailSettings)
        {
            await ConnectExchangeAsync();
        }
    }
}
