/*
 * Builds the mail account tree in code as a tree list whose rows come from the view model's tree
 * nodes and whose children come from each node's sub-folders. It also wires a drag-drop behaviour
 * and two context menus, one for accounts and one for folders, and both are looked up by resource
 * key when a row is right-clicked. The fields are set only in InitializeComponent, so it must run
 * before any handler here uses them. CanDropOnTarget decides which dragged folders or messages may
 * land on a node.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace LanvaNo.Controls.Mail
{
    public partial class MailAccountTreeControl : UserControl
    {
        // The tree is built in code (InitializeComponent below): its parts and menu items.
        private MailAccountTreeControl ucMailAccountTree;
        private TreeListView treeListView;
        private TreeListControl treeListControl;
        private MailTreeDragDropManager treeListDragDropManager;
        private BarLinkContainerItem blciFavoriteFolder;
        /// <summary>
        /// One check item per favourite folder kind; they all share one click handler, which finds
        /// each item's key in favoriteFolderItems by reference.
        /// </summary>
        private BarCheckItem bciChangeVisibleAllInbox, bciChangeVisibleAllStarred, bciChangeVisibleAllSent, bciChangeVisibleAllUnread, bciChangeVisibleAllHasCards;

        /// <summary>
        /// The menus and the button style go into Resources under fixed keys; the cell template
        /// finds the style by resource reference, and the right-click handler picks a menu by key,
        /// so the keys must stay in step.
        /// </summary>
        public void InitializeComponent()
        {
            ucMailAccountTree = this;
            PreviewMouseDown += UserControl_PreviewMouseDown;

            treeListView = new TreeListView { ChildNodesPath = nameof(MailTreeBaseVM.SubFolders), AutoExpandAllNodes = true, ShowColumnHeaders = false };
            treeListView.CustomNodeFilter += TreeListView_CustomNodeFilter;
            treeListView.FocusedRowHandleChanged += TreeListView_FocusedRowHandleChanged;
            treeListView.PreviewMouseRightButtonDown += TreeListView_PreviewMouseRightButtonDown;
            treeListView.HiddenEditor += TreeListView_HiddenEditor;
            treeListView.HiddenEditor += TreeListControlView_CellValueChanging;
            treeListView.ShowingEditor += TreeListView_ShowingEditor;

            treeListDragDropManager = new MailTreeDragDropManager();
            treeListDragDropManager.StartDrag += TreeListDragDropManager_StartDrag;
            treeListDragDropManager.DragOver += TreeListDragDropManager_DragOver;
            treeListDragDropManager.Drop += treeListView_Drop;

            // The favourites, then the accounts, each with its folders under it, by their names; then
            // each row's unread count and, on an account that doesn't reach its server, the button
            // that connects it again (its tooltip the server's answer).
            treeListControl = new TreeListControl { View = treeListView };
            treeListControl.Columns.Add(new TreeListColumn { FieldName = nameof(MailTreeBaseVM.Name) });
            treeListControl.Columns.Add(new TreeListColumn { AllowEditing = false, CellTemplate = CreateCountAndStatusTemplate() });
            treeListControl.SetBinding(DataControlBase.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(MailVM.TreeNodes)));
            Interaction.GetBehaviors(treeListControl).Add(treeListDragDropManager);

            bciChangeVisibleAllInbox = CreateFavoriteFolderItem("Inbox");
            bciChangeVisibleAllStarred = CreateFavoriteFolderItem("Starred");
            bciChangeVisibleAllSent = CreateFavoriteFolderItem("Sent");
            bciChangeVisibleAllUnread = CreateFavoriteFolderItem("Unread");
            bciChangeVisibleAllHasCards = CreateFavoriteFolderItem("With cards");

            blciFavoriteFolder = new BarLinkContainerItem { Content = "Favourite folders" };
            blciFavoriteFolder.Items.Add(bciChangeVisibleAllInbox);
            blciFavoriteFolder.Items.Add(bciChangeVisibleAllStarred);
            blciFavoriteFolder.Items.Add(bciChangeVisibleAllSent);
            blciFavoriteFolder.Items.Add(bciChangeVisibleAllUnread);
            blciFavoriteFolder.Items.Add(bciChangeVisibleAllHasCards);

            var accountMenu = new PopupMenu();
            accountMenu.Items.Add(blciFavoriteFolder);
            accountMenu.Items.Add(CreateButtonItem("Move up", BarMoveUpAccount_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("Move down", BarMoveDownAccount_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("Remove account", BarRemoveAccount_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("Folders", BarFolderManager_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("Account settings", BarAccountSettings_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("Reconnect", BarReconnect_ItemClick));
            accountMenu.Items.Add(CreateButtonItem("New folder", BarNewFolder_ItemClick));

            var folderMenu = new PopupMenu();
            folderMenu.Items.Add(CreateButtonItem("Rename", BarRename_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Delete", BarDeleteFolder_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Empty", BarEmptyFolder_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("New folder", BarNewFolder_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Add to favourites", BarAddToFavorites_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Mark all as read", MarkAsReadButtonItem_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Remove from favourites", BarRemoveFromFavorites_ItemClick));
            folderMenu.Items.Add(CreateButtonItem("Apply rules", ApplyFolderAction_ItemClick));

            var accountLoadingErrorButtonStyle = new Style(typeof(SimpleButton));
            accountLoadingErrorButtonStyle.Setters.Add(new EventSetter(ButtonBase.ClickEvent, new RoutedEventHandler(AccountLoadingErrorButton_Click)));

            Resources["AccountContextMenu"] = accountMenu;
            Resources["FolderContextMenu"] = folderMenu;
            Resources["AccountLoadingErrorButtonStyle"] = accountLoadingErrorButtonStyle;

            Content = treeListControl;
        }

        /// <summary>
        /// Each cell shows the unread count as text, followed by a reconnect button named "error"
        /// that starts collapsed. The trigger shows the button when Row.IsActive is false, and it
        /// finds the button by that same name. The button's Tag holds the row so the click handler
        /// knows which account to reconnect, and its style comes from the resource, which attaches
        /// the Click handler.
        /// </summary>
        private static DataTemplate CreateCountAndStatusTemplate()
        {
            var unreadCount = new MultiBinding { Converter = new UnreadCountDisplayConverter() };
            unreadCount.Bindings.Add(new Binding("Row.UnreadCount"));
            var count = new FrameworkElementFactory(typeof(TextBlock));
            count.SetBinding(TextBlock.TextProperty, unreadCount);
            var error = new FrameworkElementFactory(typeof(SimpleButton), "error");
            error.SetResourceReference(StyleProperty, "AccountLoadingErrorButtonStyle");
            error.SetValue(ContentControl.ContentProperty, "Reconnect");
            error.SetValue(VisibilityProperty, Visibility.Collapsed);
            error.SetBinding(TagProperty, new Binding("Row"));
            error.SetBinding(ToolTipProperty, new Binding("Row.Status.ErrorMessage"));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(count);
            panel.AppendChild(error);
            var template = new DataTemplate { VisualTree = panel };
            var inactive = new DataTrigger { Binding = new Binding("Row.IsActive"), Value = false };
            inactive.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "error"));
            template.Triggers.Add(inactive);
            return template;
        }

        /// <summary>
        /// Built as check items so that their IsChecked state carries the wanted visibility to the
        /// handler.
        /// </summary>
        private BarCheckItem CreateFavoriteFolderItem(string caption)
        {
            var item = new BarCheckItem { Content = caption };
            item.ItemClick += BciChangeVisibleFavoriteFolder_ItemClick;
            return item;
        }

        private static BarButtonItem CreateButtonItem(string caption, ItemClickEventHandler handler)
        {
            var item = new BarButtonItem { Content = caption };
            item.ItemClick += handler;
            return item;
        }

        /// <summary>
        /// First throws if the clicked item has no entry in favoriteFolderItems, so every item
        /// built here must be registered there; an unset IsChecked counts as false.
        /// </summary>
        private void BciChangeVisibleFavoriteFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            var checkItem = (BarCheckItem)e.Item;
            var favoriteFolder = favoriteFolderItems.First(f => f.Value == checkItem);

            ChangeVisibleFavoriteFolder(favoriteFolder.Key, checkItem.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Raises FocusedRowClick only for a press inside a cell of the row that is already
        /// focused; presses outside cells or on other rows are ignored.
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource;

            LightweightCellEditor lightweightCellEditor = (originalSource is DependencyObject) ? LightweightCellEditor.GetOwnerLightweightCellEditor((DependencyObject)originalSource) : null;

            if (lightweightCellEditor != null)
            {
                // The editor reports a row handle, which can be compared with the focused row
                // directly.
                int rowHandle = LightweightCellEditor.GetOwnerRowData(lightweightCellEditor).RowHandle.Value;
                if (rowHandle == treeListControl.FocusedRowHandle)
                {
                    if (FocusedRowClick != null)
                        FocusedRowClick();
                }
            }
        }

        private void TreeListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the node under the pointer before the context menu opens, so menu commands
            // know their target; the node is focused (the folder menu's commands act on the
            // focused node) and gets the menu of its kind, with the node as its items' context.
            var rowHandle = treeListView.CalcHitInfo(e.OriginalSource as DependencyObject).RowHandle;
            var node = treeListView.GetNodeByRowHandle(rowHandle);
            SetContextMenuTargetNode(this, node);
            treeListView.FocusNode(node);
            // When the pointer is on no row, or on a node that is neither an account nor a folder,
            // the menu is null, which clears the tree's ContextMenu so the previous node's menu
            // does not open.
            var menu = (PopupMenu)(node?.Content is MailAccountVM ? Resources["AccountContextMenu"] : node?.Content is MailFolderVM ? Resources["FolderContextMenu"] : null);
            if (menu != null)
                menu.DataContext = node.Content;
            treeListControl.ContextMenu = menu;
        }

        /// <summary>
        /// The selection is copied to a list first, so changes to SelectedItems during the awaits
        /// cannot disturb the loop; folders are marked one after another and other rows are
        /// skipped.
        /// </summary>
        private async void MarkAsReadButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            var targetObjs = ((ICollection<object>)ucMailAccountTree.treeListView.SelectedItems).ToList();

            foreach (var targetObj in targetObjs)
            {
                var node = targetObj as TreeListNode;

                if (node.Content is MailFolderVM treeFolder)
                {
                    await treeFolder.MarkAllAsRead(true);
                }
            }
        }

        /// <summary>
        /// 이동 가능 여부를 판단합니다.
        /// </summary>
        /// <param name="targetVM">드롭 대상</param>
        /// <param name="e">Dragging 이벤트</param>
        private bool CanDropOnTarget(MailTreeBaseVM targetVM, TreeListDragOverEventArgs e)
        {
            if (targetVM is null)
            {
                return false;
            }

            var targetFolder = targetVM as MailFolderVM;
            if (targetFolder != null && targetFolder.FolderType.IsFavoriteFolder())
            {
                return false;
            }

            if (e.DraggedRows.Count <= 0)
            {
                return false;
            }

            if (e.DraggedRows[0] is TreeListNode sourceNode && sourceNode.Content is MailFolderVM sourceFolder)
            {
                if (e.DropTargetType != DropTargetType.InsertRowsIntoNode)
                {
                    return false;
                }

                if (!(targetVM is MailFolderVM) && !(targetVM is MailAccountVM))
                {
                    return false;
                }

                if (sourceFolder == targetVM)
                {
                    return false;
                }

                if (sourceFolder.ParentVM == targetVM)
                {
                    return false;
                }

                if (targetVM.IsDescendantOf(sourceFolder))
                {
                    return false;
                }

                return sourceFolder.Account == targetVM.Account;
            }

            if (!(e.DraggedRows[0] is MailMessageVM))
            {
                return false;
            }

            var isTargetFolder = targetVM is MailFolderVM;
            var isSameAccount = ViewModel.SelectedAccount == targetVM.Account;
            var selectedAccount = ViewModel.SelectedAccount;
            // With no selected account this compares null with targetVM, which is already known to
            // be non-null, so it yields false.
            var isSelectedFolder = (selectedAccount == null ? null : selectedAccount.SelectedFolder) == targetVM;

            if (isTargetFolder && !isSelectedFolder && isSameAccount)
            {
                return e.DropTargetType == DropTargetType.InsertRowsIntoNode;
            }

            return false;
        }

        /// <summary>
        /// 지정된 노드들의 첫번째 노드를 반환합니다.
        /// </summary>
        /// <param name="nodes">기준이 될 노드 집합</param>
        internal static TreeListNode FindFirstFolderNode(TreeListNodeCollection nodes)
        {
            foreach (var node in nodes)
            {
                var folder = node.Content as MailFolderVM;
                if (folder is null)
                {
                    continue;
                }

                if (folder.FolderType != MailFolderType.UserCreate)
                {
                    return node;
                }
            }

            return null;
        }
    }
}
