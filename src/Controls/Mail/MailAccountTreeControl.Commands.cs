/*
 * Handles the routed commands and the double-click of a mail account tree. Each handler finds the
 * tree-list node that holds the control and casts the node's content to an account or folder view
 * model. If the cast fails, the handler returns without doing anything; otherwise it passes the
 * work to the view model or to a helper. Account errors lead to authorization or reconnection,
 * deletion asks for confirmation first, and folder refresh either reloads folders from the node's
 * tree data or refreshes the folder itself.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using DevExpress.Xpf.Grid;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailAccountTreeControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailAccountTreeControl : UserControl
    {
        private async void MailAccountErrorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var me = this.GetContainingTreeListNode();
            var accountVM = me?.Content as MailAccountVM;
            if (accountVM == null)
            {
                return;
            }

            // Authorization comes first: if both flags are set, only AuthorizeMailAccount runs,
            // and if neither is set, the command does nothing.
            if (accountVM.IsAuthorizationRequired)
            {
                await this.AuthorizeMailAccount(accountVM);
            }
            else if (accountVM.IsConnectionFailed)
            {
                await this.ReconnectMailAccount(accountVM);
            }
        }

        private async void TreeListControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var me = this.GetContainingTreeListNode();
            MailTreeBaseVM vm = me?.Content as MailTreeBaseVM;
            if (vm == null)
            {
                return;
            }

            // The path comes from the control's tag; a null or empty path ends the handler before
            // any folder lookup or selection change.
            string path = this.GetPathFromTag();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The folder resolved from the path is given to SelectNodeByRowHandle, which moves the
            // tree's selection to it.
            var folder = vm.GetMailFolderByPath(path);
            treeListControl.SelectNodeByRowHandle(folder);
        }

        private async void EditMailAccountCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var me = this.GetContainingTreeListNode();
            var accountVM = me?.Content as MailAccountVM;
            if (accountVM == null)
            {
                return;
            }

            await this.EditMailAccount(accountVM);
        }

        private async void DeleteMailAccountCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var me = this.GetContainingTreeListNode();
            var accountVM = me?.Content as MailAccountVM;
            if (accountVM == null)
            {
                return;
            }

            // Deletion goes ahead only when the user confirms; declining leaves the account in
            // place.
            if (!this.ShowConfirmMessage(""))
            {
                return;
            }

            await this.DeleteMailAccountCommand.Execute(accountVM);
        }

        private async void RefreshMailFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the other handlers, this one looks up the node through treeListControl rather
            // than through this control.
            var folderVM = this.treeListControl.GetContainingTreeListNode()?.Content as MailFolderVM;
            if (folderVM == null)
            {
                return;
            }

            // When TreeData.Data is non-empty, the folders are reloaded into the tree from that
            // data with the flag set to true; otherwise the folder view model refreshes itself.
            if (!string.IsNullOrEmpty(folderVM.TreeData.Data))
            {
                this.LoadMailFolders(this.treeListControl, folderVM.TreeData.Data, true);
            }
            else
            {
                await folderVM.Refresh(true);
            }
        }

        private async void MarkAllAsReadCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var me = this.GetContainingTreeListNode();
            var folderVM = me?.Content as MailFolderVM;
            if (folderVM == null)
            {
                return;
            }

            await folderVM.MarkAllAsRead();
        }

        /// <summary>
        /// Opens the account's options page only for a connected account.
        /// </summary>
        private async Task EditMailAccount(MailAccountVM vm)
        {
            // A cached status that already says connected is used as is; only a disconnected
            // cached value triggers an awaited GetNodeStatus call for a fresh answer.
            bool isConnected = vm.NodeStatus.IsConnected;
            if (!isConnected)
            {
                NodeStatusData status = await vm.GetNodeStatus();
                isConnected = status.IsConnected;
            }

            // If the account is still not connected after the fresh query, the method returns
            // without opening any window or showing a message.
            if (!isConnected)
            {
                return;
            }

            // The options screen's account page edits and keeps the account.
            await AccountOptionsService.ShowAccountOptionsAsync(MailViewModel, vm, Window.GetWindow(this), OptionPage.MailAccount);
        }
    }
}
