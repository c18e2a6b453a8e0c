/*
 * Event handlers for the mail list half of this control. Selecting an item sets the viewer's
 * message, swaps list and viewer in single layout and flags the message as being seen.
 * Double-click loads a missing body before opening a view. The toolbar actions take the current
 * item or items from MilcList and pass them on to the data access class, helpers or view models.
 * Each awaited continuation is resumed on the UI thread, and any account string comes from the
 * host MainWindow's CSMAccount, or stays null when the window is of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.Windows;
using LanvaNo.Utility;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Bars;

namespace LanvaNo.Controls.Mail
{
    public partial class MailListAndViewerControl : UserControl
    {
        #region 이벤트
        private void MilcList_MailItemSelected(object sender, MailMessageVM messageVM)
        {
            // In Single layout only one pane shows at a time. A null selection brings back the
            // list, and a real message hides the list and shows the viewer.
            LayoutOption? layoutOption = this.currentLayoutOption;

            if (layoutOption != null && layoutOption == LayoutOption.Single)
            {
                bMailList.Visibility = messageVM is null ? Visibility.Visible : Visibility.Collapsed;
                bMailViewer.Visibility = messageVM is null ? Visibility.Collapsed : Visibility.Visible;
            }

            // The viewer always gets the selection, null included, whatever the layout.
            mivcViewer.MailMessageVM = messageVM;

            MailFolderVM srcFolderVM = messageVM?.Folder;
            string messageUID = messageVM?.MailMessageHeader?.GetMessageUID();

            if (srcFolderVM != null && messageUID != null)
            {
                // Only runs when both the message's folder and its UID are known. A null
                // selection or a header without a UID skips it.
                srcFolderVM.SetSeenMessageInProcess(messageUID);
            }
        }
        private void MilcList_CurrentMailItemReplaced(object sender, MailMessageVM messageVM)
        {
            // While the viewer is showing, a replaced item is shown through the normal selection
            // path. A hidden viewer is left as it is.
            if (bMailViewer.IsVisible == true)
            {
                // The same sender and message are passed on, so the layout swap and seen marking
                // apply here too.
                this.MilcList_MailItemSelected(sender, messageVM);
            }
        }

        private async void MilcList_MailItemDoubleClick(object sender, MailMessageVM messageVM)
        {
            // A null Message means the body has not been fetched yet. If fetching it throws, the
            // error is shown in a box, but TryCreateView below still runs with the message as it
            // is.
            if (messageVM.Message == null)
            {
                try
                {
                    await messageVM.AddMessageBody().ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    var content = SealModuleHelper.GetExceptionMessageContent(exception);

                    MsgBox.Custom(Header: Code.Header.PopDeleteMsg,
                               Content: content,
                               Width: 400.0,
                               Icon: MessageBoxIcon.Error,
                               Buttons: MessageBoxButtons.OK,
                               Owner: this);
                }
            }

            this.TryCreateView(messageVM);
        }

        private async void MilcList_MarkAsReadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Nothing happens when MilcList reports no valid current items.
            if (this.MilcList.ValidateGetCurrentItems(out var items))
            {
                await this.SetMessageRead(items: items, hasRead: true).ConfigureAwait(true);
            }
        }
        private async void MilcList_MarkAsUnreadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItems(out var items))
            {
                await this.SetMessageRead(items: items, hasRead: false).ConfigureAwait(true);
            }
        }
        /// <summary>
        /// Sends the read state to the server for all items, then updates each item's local HasRead
        /// flag. Any exception from the write skips the local update and is shown in an error box,
        /// so the list keeps its old state.
        /// </summary>
        private async Task SetMessageRead(List<MailMessageVM> items, bool hasRead)
        {
            string account = null;
            if (Window.GetWindow(this) is MainWindow window)
            {
                account = window.CSMAccount;
            }

            async Task<bool> Action()
            {
                // Each item is cast to MessageBaseVM for the data access call. A null items list
                // passes on as null.
                await MailMessageDA.SetMessageRead(items: items?.Select(m => m as MessageBaseVM)?.ToList(), hasRead: hasRead, account: account);

                // Runs only after the awaited write returns, so a failed write never flips the
                // flags.
                items?.ForEach(item => item.HasRead = hasRead);

                return true;
            }

            try
            {
                await Action();
            }
            catch (Exception exception)
            {
                var content = SealModuleHelper.GetExceptionMessageContent(exception);

                MsgBox.Custom(Header: Code.Header.PopProcessFailed,
                                Content: content,
                                Width: 400.0,
                                Icon: MessageBoxIcon.Error,
                                Buttons: MessageBoxButtons.OK,
                                Owner: this);
            }
        }

        private async void MilcList_MoveToFolderButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Move and copy share one routine, and the copy flag picks the behavior.
            await this.MoveOrCopyMessage(copy: false).ConfigureAwait(true);
        }
        private async void MilcList_CopyToFolderButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await this.MoveOrCopyMessage(copy: true).ConfigureAwait(true);
        }
        private async void MilcList_DeleteButtonItemClick(object sender, EventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItems(out var items))
            {
                await this.DeleteMails(items: items, window: Window.GetWindow(this)).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The account is null unless the window is a MainWindow. Returns the helper's result,
        /// which the delete handler awaits but does not inspect.
        /// </summary>
        private async Task<bool> DeleteMails(List<MailMessageVM> items, Window window)
        {
            string account = null;
            if (window is MainWindow mainWindow)
            {
                account = mainWindow.CSMAccount;
            }

            bool result = await MailViewControlHelper.DeleteMessages(items: items, mailVM: this.MailVM, account: account, window: window).ConfigureAwait(true);

            return result;
        }

        private async void MilcList_SpamButtonItemClick(object sender, EventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItems(out var items))
            {
                // Moves rather than copies the items into the account's spam folder. When MailVM
                // or MailAccountVM is null, the whole call, including the spam folder lookup, is
                // skipped and a completed task is awaited instead.
                await (this.MailVM?.MailAccountVM?.MoveOrCopyMessages(items: items, copy: false, explicitDstFolderVM: this.MailVM.MailAccountVM.GetSpamFolderVM()) ?? Task.CompletedTask).ConfigureAwait(true);
            }
        }

        private async void MilcList_ReplyButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Reply, reply all, view source and forward act on one current item only.
            if (this.MilcList.ValidateGetCurrentItem(out var item))
            {
                await (this.MailVM?.CreateReplyMail(item) ?? Task.CompletedTask).ConfigureAwait(true);
            }
        }
        private async void MilcList_ReplyAllButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItem(out var item))
            {
                await (this.MailVM?.CreateReplyAllMail(item) ?? Task.CompletedTask).ConfigureAwait(true);
            }
        }
        private async void MilcList_ViewSourceButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItem(out var item))
            {
                // The view source request is sent through CSMManager, addressed by the names of
                // MailAccountVM and its CreateViewSource member. It is a no-op when MailVM or
                // CSMManager is null.
                var param = new ViewSourceParam(item as MailMessageVM);

                await (this.MailVM?.CSMManager?.SendMsgAsync(nameof(MailAccountVM), nameof(MailAccountVM.CreateViewSource), param) ?? Task.CompletedTask).ConfigureAwait(true);
            }
        }
        private async void MilcList_ForwardButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.MilcList.ValidateGetCurrentItem(out var item))
            {
                await (this.MailVM?.CreateForwardMail(item) ?? Task.CompletedTask).ConfigureAwait(true);
            }
        }
        #endregion
    }
}
