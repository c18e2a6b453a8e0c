/*
 * Handles the mail account tree's drag-and-drop and button or menu clicks, passing work to mail
 * view models and the account options service. Menu handlers read the tree's focused node and act
 * only when its content is the expected view model type, returning silently otherwise. The error
 * button instead walks from the clicked element's grid cell data to its row. Handlers are async
 * void, so an exception thrown after an await goes to the dispatcher rather than to any caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Mail; // MailFolderType
using LanvaNo.Windows;


using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;


namespace LanvaNo.Controls.Mail
{
    public partial class MailAccountTreeControl : UserControl
    {
        internal sealed partial class FolderDropContext
        {
            /// <summary>
            /// Does nothing unless the drop target is a folder view model; the left Ctrl key, read
            /// when this runs, chooses copying over moving, and right Ctrl is not checked.
            /// </summary>
            internal async Task DropFolder()
            {
                MailFolderVM folderVM;
                folderVM = targetVM as MailFolderVM;
                if (folderVM == null) return;

                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    await Owner.CopyMails(items, folderVM);
                }
                else
                {
                    await Owner.MoveMails(items, folderVM);
                }
            }
        }

        internal sealed class CheckItemMatcher
        {
            public BarCheckItem checkItem;

            /// <summary>
            /// Predicate for searching a folder-type-to-check-item map for the entry holding
            /// checkItem, compared with ==.
            /// </summary>
            internal bool MatchesCheckItem(KeyValuePair<MailFolderType, BarCheckItem> item)
            {
                return item.Value == checkItem;
            }
        }

        private async void AccountError_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element;
            element = sender as FrameworkElement;
            // Each cast below ends the handler quietly when the sender, its cell data or the row
            // is not of the expected type.
            if (element == null) return;

            EditGridCellData cellData;
            cellData = element.DataContext as EditGridCellData;
            if (cellData == null) return;

            object row;
            row = cellData.Row;

            MailAccountVM accountVM;
            accountVM = row as MailAccountVM;
            if (accountVM == null) return;

            // The three checks are independent and run in order, each reading the account's state
            // after the previous await, so one click can reauthorize, reconnect and then open the
            // options window.
            if (accountVM.IsAuthorizationRequired)
            {
                await ReauthorizeAccount(accountVM);
            }

            if (accountVM.IsConnectionFailed)
            {
                await accountVM.ReconnectAsync();
            }

            if (!accountVM.IsActive)
            {
                await AccountOptionsService.ShowAccountOptionsAsync(MailViewModel, accountVM, Window.GetWindow(this), OptionPage.MailAccount);
            }
        }

        private async void AccountSettings_ItemClick(object sender, ItemClickEventArgs e)
        {
            TreeListNode node;
            node = FocusedNode;

            MailAccountVM accountVM;
            // A null focused node and non-account content both give null here, so either case ends
            // the handler.
            accountVM = (node == null ? null : node.Content) as MailAccountVM;
            if (accountVM == null) return;

            await AccountOptionsService.ShowAccountOptionsAsync(MailViewModel, accountVM, Window.GetWindow(this), OptionPage.MailAccount);
        }

        private async void AddToFavorites_ItemClick(object sender, ItemClickEventArgs e)
        {
            TreeListNode node;
            node = FocusedNode;

            MailFolderVM folderVM;
            folderVM = (node == null ? null : node.Content) as MailFolderVM;
            if (folderVM == null) return;

            await folderVM.SetFavoriteAsync(true);
        }

        private async void ApplyFolderAction_ItemClick(object sender, ItemClickEventArgs e)
        {
            TreeListNode node;
            node = FocusedNode;

            MailFolderVM folderVM;
            folderVM = (node == null ? null : node.Content) as MailFolderVM;
            if (folderVM == null) return;

            // Declining the confirmation stops before any rules run; the rules are applied through
            // the account that owns the folder.
            if (!ShowConfirm("")) return;

            await folderVM.Account.ApplyFolderRulesAsync(folderVM);
        }

        private async void EmptyFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            TreeListNode node;
            node = FocusedNode;

            object content;
            content = node == null ? null : node.Content;

            MailFolderVM folderVM;
            folderVM = content as MailFolderVM;
            if (folderVM == null) return;

            string message;
            message = IsDeletedFolder(folderVM.Folder) || IsJunkFolder(folderVM.Folder) ? "" : "";

            if (!ShowConfirm(message)) return;

            // Clearing IsBusy in finally keeps the folder from staying marked busy if EmptyAsync
            // throws.
            folderVM.IsBusy = true;
            try
            {
                await folderVM.EmptyAsync();
            }
            finally
            {
                folderVM.IsBusy = false;
            }
        }
    }
}
