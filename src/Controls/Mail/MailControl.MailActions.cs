/*
 * Handles mail actions for the mail control: deleting or forwarding a selected message, starting
 * background synchronization, reacting to folder-selection steps, and opening a send window.
 * Delete and forward check the mail list's selection first and use the project control's selection
 * only when no mail message is selected. Each action passes the window containing this control as
 * the owner to the handler or window it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailControl.xaml
    /// </summary>
    public partial class MailControl
    {
        private async void FnMailDeleteItem()
        {
            // Only the first selected message is used, and a null selection collection is treated
            // like an empty one.
            MailMessageVM mailMessageVM = mvcMailListAndViewerControl.SelectedMailMessages?.FirstOrDefault();

            if (mailMessageVM != null)
            {
                await MessageDeleteHandler.DeleteAsync(Window.GetWindow(this), mailMessageVM);
                return;
            }

            // Reached only when no mail message is selected.
            ProjectMessageVM projectMessageVM = pcProjectControl.SelectedProjectMessages?.FirstOrDefault();

            if (projectMessageVM != null)
            {
                await MessageDeleteHandler.DeleteAsync(Window.GetWindow(this), projectMessageVM);
            }
        }

        private async void FnMailForward()
        {
            MailMessageVM mailMessageVM = mvcMailListAndViewerControl.SelectedMailMessages?.FirstOrDefault();

            if (mailMessageVM != null)
            {
                await ProjectMessageHandler.ForwardAsync(Window.GetWindow(this), mailMessageVM);
                return;
            }

            ProjectMessageVM projectMessageVM = pcProjectControl.SelectedProjectMessages?.FirstOrDefault();

            if (projectMessageVM != null)
            {
                await ProjectMessageHandler.ForwardAsync(Window.GetWindow(this), projectMessageVM);
            }
        }

        private async void FnMailSynchronize()
        {
            // Each manual synchronization resets the periodic timer interval to five minutes.
            mailAccountSynchronizeTimer.Interval = TimeSpan.FromMinutes(5);

            // An account qualifies when its local-folder flag is false or unset and
            // synchronization is explicitly true, so a null UseSynchronization excludes it.
            var accountVm = ViewModel.MailAccounts.Where(x => (x.UseLocalFolder == false || x.UseLocalFolder == null) && x.UseSynchronization == true);

            if (accountVm.Any())
            {
                // The query is turned into a list so the background job gets a fixed set of
                // accounts.
                await mtmcBackgroundTask.StartBackgroundJob(accountVm.ToList());
            }
        }

        private async void FolderSelectStepChanged(object sender, string message)
        {
            var folderVM = sender as MailFolderVM;

            // Skips a missing folder or folder id, any existing message selection, or a folder
            // that is already displayed.
            if (folderVM == null
                || string.IsNullOrEmpty(folderVM.FolderId)
                || mvcMailListAndViewerControl.SelectedMailMessages.Any()
                || mvcMailListAndViewerControl.IsShowingFolder(folderVM.FolderId))
            {
                return;
            }

            // Continues only for the one step message loaded from the string resources.
            if (message != StringResourceLoader.GetString(61742))
            {
                return;
            }

            // Passes the selection check and the message check to PollSelection, along with the
            // argument 7.
            await PollSelection(() => IsFolderSelected(folderVM), () => HasFolderMessages(folderVM), 7);
        }

        private async void FnMailSend()
        {
            MainWindow.CheckReaded();

            // No send window is opened when the application has no main window.
            if (Application.Current.MainWindow == null)
            {
                return;
            }

            Window owner = Window.GetWindow(this);

            List<MailAccountVM> mailAccounts = MailAccountHelper.GetMailAccounts(owner);
            MailAccountVM mailAccount = MailAccountHelper.GetSelectedMailAccount(owner, null);

            CirculationFolderVM lastCirculationFolderVM = MainWindow.GetCurrentCirculationFolder();

            // This is null when there is no current circulation folder or it has no last used
            // circulation.
            int? defaultStorageId = lastCirculationFolderVM?.LastUsedCirculation?.Id;

            MailSendWindow mailSendWindow = await MailSendWindow.OpenAsync(mailAccounts, mailAccount, owner, defaultStorageId, null, null);

            // Show opens the window without blocking, so this method returns while the window
            // stays open.
            mailSendWindow.Show();
        }
    }
}
