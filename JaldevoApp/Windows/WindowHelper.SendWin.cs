using DevExpress.Xpf.Editors;
using Jaldevo.App.Dialogs;
using LanvaNo.ViewModel.Mail;
using System.Threading.Tasks;
using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>The compose window's checks before sending, and its owner.</summary>
    public static partial class WindowHelper
    {
        public static void SetOwner(Window owner, Window window)
        {
            if (owner != null && owner != window)
                window.Owner = owner;
        }

        /// <summary>False, with the message shown, when the editor's text is longer than the limit.</summary>
        public static Task<bool> IsInputLengthValidAsync(TextEdit edit, int maxLength, string message)
        {
            if ((edit.Text ?? "").Length <= maxLength)
                return Task.FromResult(true);
            MessageDialog.Show(message, Window.GetWindow(edit), MessageDialogType.Error);
            return Task.FromResult(false);
        }

        /// <summary>False, with a message, when the mail has no account to be sent from.</summary>
        public static Task<bool> IsValidSenderAccountAsync(MailSendVM viewModel)
        {
            if (viewModel.SenderAccount != null)
                return Task.FromResult(true);
            MessageDialog.Show(Multilingual.GetMLACode("msg_no_sender_account"), null, MessageDialogType.Error);
            return Task.FromResult(false);
        }
    }
}
