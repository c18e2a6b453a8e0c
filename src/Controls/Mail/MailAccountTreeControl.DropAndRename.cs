/*
 * Lets the mail account tree select a folder, react to drag-and-drop and focus changes, and rename
 * folders in place. A drop onto a node moves either one dragged folder or a group of dragged
 * messages to that node's item. Focus and selection changes both go through
 * TreeListControlView_FocusedNodeChangedAsync. A folder rename compares the edited name with the
 * stored folder name and puts the stored name back if the new one is empty or the rename throws.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    public partial class MailAccountTreeControl : UserControl
    {
        public async Task SelectFolderAsync(MailFolderVM folderVM)
        {
            // The tree selection is set before the focus handler runs, so the handler sees the
            // folder already selected.
            treeListControl.SelectedItem = folderVM;
            await TreeListControlView_FocusedNodeChangedAsync(folderVM);
        }

        private async void treeListView_Drop(object sender, TreeListDropEventArgs e)
        {
            // The drop is marked handled first, so the grid does not move the rows itself even
            // when this method returns early.
            e.Handled = true;
            try
            {
                MailTreeBaseVM? draggedVM = null;
                MailTreeBaseVM? targetVM = null;

                TreeListNode? treeListNode;
                object? o;

                treeListNode = e.TargetNode;
                o = treeListNode?.Content;
                targetVM = o as MailTreeBaseVM;
                // The first dragged row decides between a folder drop and a message drop.
                if (targetVM == null || e.DraggedRows.Count == 0)
                    return;

                treeListNode = e.DraggedRows[0] as TreeListNode;
                o = treeListNode?.Content;
                draggedVM = o as MailFolderVM;
                if (draggedVM != null)
                {
                    await MoveMailFolderAsync((MailFolderVM)draggedVM, targetVM);
                    return;
                }

                // Reaching this point means the first row is not a folder node, so the dragged
                // rows are treated as messages.
                o = e.DraggedRows[0] as MailMessageVM;
                if (o == null)
                    return;
                // If any other dragged row is not a MailMessageVM, Cast throws and the catch below
                // logs it, so nothing is moved.
                var items = e.DraggedRows.Cast<MailMessageVM>().ToList();

                await MailMessageMover(async () => await MoveMailMessagesAsync(targetVM, items), null);
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }
        }

        private async void TreeListControlView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            await TreeListControlView_FocusedNodeChangedAsync(e.RowData.Row);
        }
        
        private async void TreeListControlView_CellValueChanging(object sender, TreeListEditorEventArgs e)
        {
            MailFolderVM? currentFolder = null;
            string? currentKey = null;

            treeListView.AllowDragDrop = false;
            treeListView.AllowNodeDragDrop = false;

            object? o = e.Node?.Content;

            currentFolder = o as MailFolderVM;
            if (currentFolder is null)
                return;

            // GetName returns the edited name, while Folder.Name still holds the stored one, so
            // equal values mean nothing changed.
            string newName = currentFolder.GetName();
            currentKey = currentFolder.Folder.Name;
            if (currentKey == newName)
                return;

            if (newName.IsEmpty())
            {
                currentFolder.SetName(currentKey);
                return;
            }

            // CurrentItem is cleared while the rename runs, and the finally block sets it back to
            // this folder whether or not the rename succeeds.
            treeListControl.CurrentItem = null;
            try
            {
                try
                {
                    await currentFolder.RenameMailFolderAsync(newName);
                }
                catch (Exception ex)
                {
                    Log.e(ex);
                    // If the rename fails, the shown name goes back to the stored one.
                    currentFolder.SetName(currentKey);
                }
            }
            finally
            {
                treeListControl.CurrentItem = currentFolder;
            }
        }

    }
}
