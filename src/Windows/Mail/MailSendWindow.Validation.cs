/*
 * Checks the mail-send form's sender and the lengths of the To, CC, BCC and subject inputs before
 * sending, and refreshes the signature when the sender selection changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Types;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailSendWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class MailSendWindow : BaseWindow
    {
        /// <summary>
        /// Each check is awaited in turn and the first failure returns false, so later fields are
        /// not checked; each length check gets its own limit and over-length message constant.
        /// </summary>
        private async Task<bool> IsValidSendMailData()
        {
            { var isSenderValid = await WindowHelper.IsValidSenderAccountAsync(viewModel);if(!isSenderValid){return false;} };
            {var isToValid = await WindowHelper.IsInputLengthValidAsync(mleTo, MessageMaxLength.MailReceiveAddress, VvertMes.MessageMailReceiveInputOver);if(!isToValid){return false;}}
            {var isCcValid = await WindowHelper.IsInputLengthValidAsync(mleCc, MessageMaxLength.MailReceiveAddress, VvertMes.MessageMailCCInputOver);if(!isCcValid){return false;}}
            {var isBccValid = await WindowHelper.IsInputLengthValidAsync(mleBcc, MessageMaxLength.MailReceiveAddress, VvertMes.MessageMailBCCInputOver);if(!isBccValid){return false;}}
            {var isSubjectValid = await WindowHelper.IsInputLengthValidAsync(teSubject, MessageMaxLength.MailSubject, VvertMes.MessageMailTitleInputOver);if(!isSubjectValid){return false;}}
            return true;
        }

        private async void ditFrom_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The signature is refreshed only for a MailSenderViewItem selection, when the new
            // value is non-null or the view model reports no existing template.
            if (cbeFrom.SelectedItem is MailSenderViewItem && (e.NewValue is not null || viewModel.HasExistsTemplate() == false))
            {
                // Runs before FillSignatureItems so the items are filled after the view model's
                // signature update.
                viewModel.UpdateSignature();
                FillSignatureItems();
            }
            // Focus moves to To when the editor control is initialized or no recipients are
            // entered yet.
            if (mecEditorControl.IsInitialized || viewModel.MailTo.Any() == false) mleTo.Focus();
        }
    }
}
