/*
 * Provides the mail account tree's context-menu commands, drag-and-drop handling and public focus
 * helpers. Most menu handlers read the focused node's content, cast it to a folder or account view
 * model and return silently on a mismatch. They may then ask for input or confirmation, await the
 * view model's async operation and show any caught exception. Dragging is gated in StartDrag,
 * labelled in CustomDraggingInfo and completed in Drop through ViewModel.PerformDropAsync. Rename
 * sets the renamingFolder flag and turns on in-place editing, and the focus helpers return whether
 * focus actually moved.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using Microsoft.Win32;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using Jaldevo.Windows;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    ///     Interaction logic for MailAccountTreeControl.xaml
    /// </summary>
    public partial class MailAccountTreeControl : UserControl
    {
        private async void TreeListDragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            // Hands the drag details, the dragged nodes and the node under the drop point to the
            // view model, which performs the move.
            await ViewModel.PerformDropAsync(e.DraggingInfo, e.SourceNodes, e.DropInfo.Node);
        }

        private void TreeListDragDropManager_CustomDraggingInfo(object sender, CustomDraggingInfoArgs e)
        {
            // Only folder records get a description and Allow set, so other records leave the
            // arguments untouched.
            if (e.Record is MailFolderVM folderVM)
            {
                e.SourceDescription = folderVM.FullName;
                e.Allow = true;
            }
        }

        private async void BarNewFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Casts to the shared base type, so any node whose content derives from MailTreeBaseVM
            // can receive a new folder, and any other node ends the handler.
            var vm = treeListView.FocusedNode?.Content as MailTreeBaseVM;
            if (vm == null)
                return;

            // A selection length of 999 reaches past any realistic default name, so the whole
            // default text starts selected and typing replaces it.
            var dlg = new EditTextWindow
            {
                Title = Utility.GetUIMessage("NewFolder"),
                Owner = this.FindOuterParent<Window>(),
                EditText = Utility.GetUIMessage("NewFolderDefaultName"),
                SelectedValueStart = 0,
                SelectedValueLength = 999
            };
            var b = dlg.ShowDialog();
            // The folder is created only when IsTrue reports the dialog result as accepted, so
            // cancelling or closing the dialog ends the handler.
            if (!b.IsTrue())
                return;
            try
            {
                await vm.CreateFolderAsync(dlg.EditText);
            }
            catch (Exception ex)
            {
                // The server's refusal (or an empty name) is shown to the user.
                Utility.ShowError(ex);
            }
        }

        private async void BarDeleteFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailFolderVM;
            // Any nonzero NoDelete value blocks deletion before the user is even asked.
            if (vm == null || vm.Folder.NoDelete != 0)
                return;
            // Only an explicit true answer proceeds, so No and closing the prompt both leave the
            // folder alone.
            if (Utility.ShowQuestion(this, Utility.GetUIMessage("Delete_q"), vm.Name) != true)
                return;

            try
            {
                await vm.DeleteAsync();
            }
            catch (Exception ex)
            {
                // The server's refusal is shown to the user.
                Utility.ShowError(ex);
            }
        }

        private async void BarEmptyFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailFolderVM;
            if (vm == null)
                return;
            // The localized format string receives the folder's name as its placeholder argument.
            var msg = string.Format(Utility.GetUIMessage("EmptyFolder_q_Format"), vm.MailFolder.Name);
            if (Utility.ShowQuestion(this, msg) != true)
                return;

            try
            {
                await vm.EmptyAsync();
            }
            catch (Exception ex)
            {
                // The server's refusal is shown to the user.
                Utility.ShowError(ex);
            }
        }

        private async void BarAddToFavorites_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailFolderVM;
            if (vm == null)
                return;

            try
            {
                await vm.AddToFavoritesAsync();
            }
            catch (MailException ex)
            {
                Utility.ShowError(ex);
            }
        }

        private async void BarRemoveFromFavorites_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailFolderVM;
            if (vm == null)
                return;

            try
            {
                await vm.RemoveFromFavoritesAsync();
            }
            catch (MailException ex)
            {
                Utility.ShowError(ex);
            }
        }

        private void BarRename_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailFolderVM;
            if (vm == null)
                return;
            // The focused node is focused again before ShowEditor, so the in-place editor opens on
            // that row; editing is let through for this one rename.
            renamingFolder = true;
            treeListView.ShowInplaceEditor = true;
            treeListView.FocusNode(treeListView.FocusedNode);
            treeListView.ShowEditor();
        }

        private async void BarAccountSettings_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailAccountVM;
            if (vm == null)
                return;
            // Opens the options for this account at the MailAccount page, owned by the window that
            // contains this control.
            await AccountOptionsService.ShowAccountOptionsAsync(MailViewModel, vm, this.FindOuterParent<Window>(), OptionPage.MailAccount);
        }

        private void BarFolderManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailAccountVM;
            if (vm == null)
                return;
            var dlg = new FolderManagerWindow
            {
                Owner = this.FindOuterParent<Window>(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.SetVM(vm);
            // The tree is refreshed only when the manager dialog returns true, so cancelling keeps
            // the displayed data as it was.
            if (dlg.ShowDialog() == true)
            {
                treeListControl.RefreshData();
            }
        }

        public bool HasAnyFocusedItem()
        {
            return treeListView.FocusedNode != null;
        }

        public bool FocusToFirstAccountInbox()
        {
            // The first child of an account is its inbox (the favourites' node, above the accounts,
            // is passed over). An account with no children returns false and changes no focus.
            var firstAccount = treeListView.AllNodes.FirstOrDefault(node => node.Content is MailAccountVM);
            // There is no account node in the tree at all.
            if (firstAccount == null)
                return false;

            var inbox = firstAccount.Nodes.FirstOrDefault();

            if (inbox == null)
                return false;

            treeListView.FocusNode(inbox);

            return true;
        }

        public bool FocusToAccountFolder(string accountSid, string folderSid = null)
        {
            // For example, ("a1") focuses account a1 itself, while ("a1", "f2") searches for f2
            // under that account. An unknown account or folder returns false and leaves focus
            // where it was.
            var accountNode = treeListView.AllNodes.GetNode(accountSid);
            if (accountNode == null)
                return false;

            // A null, empty or whitespace folder sid means the account node itself is the target.
            if (string.IsNullOrWhiteSpace(folderSid))
            {
                treeListView.FocusNode(accountNode);
                return true;
            }

            var folderNode = accountNode.GetNode(folderSid);
            if (folderNode != null)
            {
                treeListView.FocusNode(folderNode);
                return true;
            }

            return false;
        }

        private void TreeListDragDropManager_StartDrag(object sender, TreeListStartDragEventArgs e)
        {
            // Only the first dragged row is checked. If it is not a folder, the handler returns
            // without setting Allow.
            if (!(e.DragRows.FirstOrDefault()?.Content is MailFolderVM vm))
            {
                return;
            }

            // Root folders cancel the drag outright instead of merely not allowing it.
            if (vm.IsRootFolder)
            {
                treeListDragDropManager.Cancel();
            }
            else
            {
                e.Allow = true;
            }
        }

        private async void BarReconnect_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Takes the account from the bar item's DataContext rather than from the focused node.
            if (!(e.Item.DataContext is MailAccountVM vm))
                return;

            await Reconnect(vm);
        }

        private async Task Reconnect(MailAccountVM vm)
        {
            // Shared by the menu item and the loading-error button. A null result leaves IsEnabled
            // unchanged, and a value overwrites it.
            var retValue = await vm.Reconnect(this.FindOuterParent<Window>());
            if (retValue.HasValue)
                vm.IsEnabled = retValue.Value;
        }

        private async void AccountLoadingErrorButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The error button carries its account in Tag, so no tree focus is needed.
            if (sender is FrameworkElement btn && btn.Tag is MailAccountVM vm)
                await Reconnect(vm);
        }

        public void ClearFocusedRow()
        {
            // Clears the selection through the grid control rather than moving node focus.
            treeListControl.SelectedRow = null;
        }

        private void BarMigrateToGraph_ItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = treeListView.FocusedNode?.Content as MailAccountVM;
            if (vm == null)
                return;
        }
    }
}
