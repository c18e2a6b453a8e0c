/*
 * Opens a mail compose window and, once it loads, fills its editor in a fixed order. Each opener
 * builds a compose view model from the online accounts and a default account picked for the
 * message, initializes it, and shows it over the owner. On load, auto-save is paused unless in
 * address-book mode. The reference, header and signature blocks are then written, the cursor goes
 * to the start, a snapshot of the data is taken and auto-save restarts.
 */
using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanvaNo.Business.Mail;
using LanvaNo.Converters.Project;
using LanvaNo.Properties;
using LanvaNo.Types.Mail;
using System.Runtime.CompilerServices;
using LanvaNo.Types.Card;

namespace LanvaNo.Windows.Mail
{
    public partial class MailSendWindow : BaseWindow
    {
        /// <summary>
        /// The replyAll flag goes straight to the view model's initialization before the window is
        /// displayed.
        /// </summary>
        public static async Task<MailSendWindow?> OpenNewWindowAsync(Dispatcher dispatcher, MessageBaseVM messageVM, bool replyAll, Window owner)
        {
            List<MailAccountVM> onlineAccountVMList = OnlineAccounts();
            MailSendVM sendVM = new MailSendVM(onlineAccountVMList, GetDefaultAccountVM(onlineAccountVMList, messageVM));
            await sendVM.InitializeAsync(messageVM, replyAll);
            return Display(sendVM, owner);
        }

        /// <summary>
        /// Same flow as the reply overload, but the view model is initialized from contact info
        /// instead of a reply flag.
        /// </summary>
        public static async Task<MailSendWindow?> OpenNewWindowAsync(Dispatcher dispatcher, MessageBaseVM messageVM, CardContactInfo contactInfo, Window owner)
        {
            List<MailAccountVM> onlineAccountVMList = OnlineAccounts();
            MailSendVM sendVM = new MailSendVM(onlineAccountVMList, GetDefaultAccountVM(onlineAccountVMList, messageVM));
            await sendVM.InitializeAsync(messageVM, contactInfo);
            return Display(sendVM, owner);
        }

        async void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mecEditorControl.When(viewModel.HtmlContent);

            if (!viewModel.IsAddressBook)
            {
                // Stops the timer and waits for any running save, so no save overlaps the block
                // inserts below.
                await PauseAutoSaveAsync();
            }

            await InsertReferenceHtmlAsync();
            await InsertHeaderHtmlAsync();

            // The signature is inserted only when the content does not already match this pattern;
            // a reopened draft's text already holds its signature block.
            if (viewModel.DraftSid == null && !Regex.Match(viewModel.HtmlContent, "<unreadable>").Success)
            {
                await InsertSignatureAsync();
            }

            await mecEditorControl.SetCursorPositionAsync(0);
            await mecEditorControl.SetContentFocusAsync();

            // Set only after every block is inserted and focus is placed.
            isInitialContentReady = true;

            if (viewModel.ToRecipients.Any())
            {
                // The popup task is discarded so loading continues without waiting for it.
                _ = OpenAddressBookPopup();
            }

            // Taken only after every insert, so it holds the assembled content.
            initData = await viewModel.GetData();

            // The window can close during the awaits above, and returning here keeps auto-save
            // from restarting on a closed window.
            if (isClosed)
            {
                return;
            }

            RunAutoSavedTask();
        }

        private async Task PauseAutoSaveAsync()
        {
            isAutoSavePaused = true;
            autoSaveTimer.Stop();
            await autoSaveTask;
        }

        private async Task InsertReferenceHtmlAsync()
        {
            if (string.IsNullOrEmpty(viewModel.ReferenceHtml))
            {
                return;
            }

            // Index -1 is passed for the reference block, which is skipped when the reference HTML
            // is null or empty.
            await mecEditorControl.SetBlockHtmlAsync(-1, viewModel.ReferenceHtml);
        }

        private async Task InsertHeaderHtmlAsync()
        {
            await mecEditorControl.SetBlockHtmlAsync(MailEditorBlock.Header, viewModel.HeaderHtml);
        }

        private async Task InsertSignatureAsync()
        {
            // With signatures turned off, the block is still set, to an empty string.
            await mecEditorControl.SetBlockHtmlAsync(MailEditorBlock.Signature, viewModel.UseSignature ? viewModel.SignatureText : string.Empty);
        }
    }
}
