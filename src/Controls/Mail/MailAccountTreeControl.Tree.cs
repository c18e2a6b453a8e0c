using DevExpress.Xpf.Grid;
using Jaldevo.Common.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The small members that the tree's pieces call.</summary>
    public partial class MailAccountTreeControl : UserControl
    {
        internal sealed partial class FolderDropContext
        {
            internal MailAccountTreeControl Owner;
            internal MailTreeBaseVM targetVM;
            internal List<MailMessageVM> items;
        }

        private sealed class AccountCommand
        {
            private readonly Action<MailAccountVM> run;

            public AccountCommand(Action<MailAccountVM> run) => this.run = run;

            public Task Execute(MailAccountVM accountVM)
            {
                run(accountVM);
                return Task.CompletedTask;
            }
        }

        private MailVM MailViewModel => ViewModel;

        private TreeListNode FocusedNode => treeListView.FocusedNode;

        private AccountCommand DeleteMailAccountCommand => new AccountCommand(ViewModel.RemoveAccount);

        /// <summary>The node that a row's command or button acts on: the focused one.</summary>
        private TreeListNode GetContainingTreeListNode() => treeListView.FocusedNode;

        /// <summary>The folder path that the control was given in its Tag.</summary>
        private string GetPathFromTag() => Tag as string;

        private bool ShowConfirm(string message) => JaldevoBox.ShowConfirm(Window.GetWindow(this), message);

        private bool ShowConfirmMessage(string message) => ShowConfirm(message);

        private static bool IsDeletedFolder(MailFolder folder) => folder.Type == MailFolderType.Trash;

        private static bool IsJunkFolder(MailFolder folder) => folder.Type == MailFolderType.Junk;

        private static void SetContextMenuTargetNode(MailAccountTreeControl control, TreeListNode node) => control.ContextMenuTargetNode = node;

        private static bool GetIsFavoriteAllFolder(MailFolderType type) => MailVM.GetIsFavoriteAllFolder(type);

        /// <summary>The name that the account keeps: its display name, else its address.</summary>
        private static string KeptAccountName(MailAccountVM account) =>
            string.IsNullOrEmpty(account.MailAccount.DisplayName) ? account.MailAccount.EmailAddress : account.MailAccount.DisplayName;

        private void ChangeVisibleFavoriteFolder(MailFolderType type, bool visible)
        {
            MailVM.SetFavoriteAllFolder(type, visible);
            ViewModel.LoadFavorites();
        }

        private void TreeListView_CustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            if (e.Node.Content is MailFolderVM folderVM)
            {
                e.Visible = folderVM.IsVisible || HasAnyVisibleSubfolder(folderVM);
                e.Handled = true;
            }
            // The favourites' node shows while it holds a favourite.
            else if (e.Node.Content is MailFavoritesVM favorites)
            {
                e.Visible = favorites.SubFolders.Count > 0;
                e.Handled = true;
            }
        }

        /// <summary>An account whose sign-in was refused signs in again with its kept password.</summary>
        private Task ReauthorizeAccount(MailAccountVM accountVM) => accountVM.ReconnectAsync();

        private Task AuthorizeMailAccount(MailAccountVM accountVM) => ReauthorizeAccount(accountVM);

        private Task ReconnectMailAccount(MailAccountVM accountVM) => Reconnect(accountVM);

        private void LoadMailFolders(TreeListControl tree, string data, bool refresh) => tree.RefreshData();

        /// <summary>A focused account, folder or favourite becomes the selected one, and the list follows.</summary>
        private Task TreeListControlView_FocusedNodeChangedAsync(object row)
        {
            if (row is MailTreeBaseVM node)
            {
                ViewModel.SelectedAccount = node.Account;
                node.Account.SelectedFolder = row as MailFolderVM;
            }
            // A favourite opens its folder (one of all the accounts' shows as the first account's).
            else if (row is MailFavoriteVM favorite && favorite.Folder.Account != null)
            {
                ViewModel.SelectedAccount = favorite.Folder.Account;
                favorite.Folder.Account.SelectedFolder = favorite.Folder;
            }
            return SelectRow(row);
        }

        /// <summary>Moves a folder, with what it holds, under another folder or to the top of its account.</summary>
        private async Task MoveMailFolderAsync(MailFolderVM folderVM, MailTreeBaseVM targetVM)
        {
            if (folderVM == targetVM || targetVM.IsDescendantOf(folderVM) || folderVM.Account != targetVM.Account)
                return;
            await folderVM.MoveToAsync(targetVM);
            treeListControl.RefreshData();
        }

        private async Task MoveMailMessagesAsync(MailTreeBaseVM targetVM, List<MailMessageVM> items)
        {
            if (targetVM is MailFolderVM folderVM)
                await MoveMessagesAsync(items, folderVM);
        }

        private static Task MailMessageMover(Func<Task> move, object state) => move();

        internal Task CopyMails(List<MailMessageVM> items, MailFolderVM folderVM) => CopyMessagesAsync(items, folderVM);

        internal Task MoveMails(List<MailMessageVM> items, MailFolderVM folderVM) => MoveMessagesAsync(items, folderVM);
    }

    internal static class Utility
    {
        /// <summary>A text of the program's resources by its key; an absent key gives "".</summary>
        public static string GetUIMessage(string key) => LanvaNo.Properties.Resources.ResourceManager.GetString(key) ?? "";

        public static void ShowError(Exception exception) => MessageBox.Show(exception.Message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Error);

        public static bool? ShowQuestion(DependencyObject owner, string message, params object[] args)
        {
            var text = args.Length == 0 ? message : string.Join(Environment.NewLine, new[] { message }.Concat(args.Select(arg => arg?.ToString())));
            return JaldevoBox.ShowConfirm(Window.GetWindow(owner), text);
        }
    }

    internal enum ResultBoxIconType
    {
        Information,
        Question,
    }


    internal static class Log
    {
        public static void e(Exception exception) => Trace.WriteLine(exception);
    }

    internal static class TreeActionExtensions
    {
        /// <summary>Raises the event, if anyone listens.</summary>
        public static Task InvokeAsync(this Action action)
        {
            action?.Invoke();
            return Task.CompletedTask;
        }

        /// <summary>The node of the account (by its id) or folder (by its full name).</summary>
        public static TreeListNode GetNode(this IEnumerable<TreeListNode> nodes, string sid) =>
            nodes.FirstOrDefault(node => node.Content is MailAccountVM account ? account.AccountId == sid : node.Content is MailFolderVM folder && folder.FullName == sid);

        public static TreeListNode GetNode(this TreeListNode node, string sid) => MailAccountTreeControl.FindFolderNode(node, sid);

        /// <summary>Moves the dragged folders under the node they were dropped on.</summary>
        public static async Task PerformDropAsync(this MailVM mailVM, string draggingInfo, IList<TreeListNode> sourceNodes, TreeListNode targetNode)
        {
            if (targetNode?.Content is not MailTreeBaseVM targetVM)
                return;
            foreach (var node in sourceNodes)
                if (node.Content is MailFolderVM folderVM && folderVM != targetVM && !targetVM.IsDescendantOf(folderVM) && folderVM.Account == targetVM.Account)
                    await folderVM.MoveToAsync(targetVM);
        }
    }
}
