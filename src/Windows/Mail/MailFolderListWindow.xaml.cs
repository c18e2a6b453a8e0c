/*
 * Shows a mail account and its folder tree in a DevExpress tree list, so the user can pick a
 * folder, which is returned through SelectedFolderVM with DialogResult true. Folders can also be
 * created, deleted and renamed in place; the buttons and bar items pass this work to the view
 * models' async methods. Renaming takes three steps: the rename item turns editing on and opens
 * the editor, ShowingEditor refuses nodes that are not folders, and HiddenEditor turns editing off
 * again and then commits or reverts the name. Each resize saves the window size to
 * TreeMailFolderManager, and the constructor applies the saved size.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Jaldevo.App.GridWindows;
using Jaldevo.App.Tools;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// Interaction logic for MailFolderListWindow.xaml
    /// </summary>
    public partial class MailFolderListWindow : BaseWindow
    {
        /// <summary>
        /// Set only by the OK handler, and only to a MailFolderVM; it stays null when the dialog is
        /// cancelled.
        /// </summary>
        public MailFolderVM SelectedFolderVM { get; private set; }

        /// <summary>
        /// Can hold the account node as well as a folder node, so each handler casts it to the type
        /// it needs.
        /// </summary>
        public MailTreeBaseVM SelectedVM
        {
            get { return (MailTreeBaseVM)GetValue(SelectedVMProperty); }
            set { SetValue(SelectedVMProperty, value); }
        }

        private MailAccountVM mailAccountVM;

        public static readonly DependencyProperty
            SelectedVMProperty = DependencyProperty.Register(
            nameof(SelectedVM),
            typeof(MailTreeBaseVM),
            typeof(MailFolderListWindow));

        public MailFolderListWindow(MailAccountVM mailAccountVM)
        {
            InitializeComponent();
            this.mailAccountVM = mailAccountVM;
            // The tree is rooted at this single account item.
            treeListControl.ItemsSource
                = new ObservableCollection<MailTreeBaseVM> { mailAccountVM };
            SetCurrentValue(DialogWindowBase.
                ContentSizeProperty, TreeMailFolderManager.MailFoldersWindowSize);
        }

        private void AccountImages_ImageLoaded(object sender, EventArgs e)
        {
            treeListControl.RefreshData();
        }

        private async void NewFolderButton_Click(
            object sender, RoutedEventArgs e)
        {
            string folderName = dDialog.Input("Folder name", this);
            if (string.IsNullOrEmpty(folderName))
                return;

            MailFolderVM folder;
            // With nothing selected, the folder is created under the account itself; for example,
            // entering "Archive" with no selection makes a top-level folder.
            MailTreeBaseVM parentVM = SelectedVM;
            if (parentVM != null)
                folder = await parentVM.CreateFolderAsync(folderName);
            else
                folder = await mailAccountVM.CreateFolderAsync(folderName);

            TreeMailFolderManager.DialogNewFolderToRoot(this, folder);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            MailFolderVM folderVM
                = SelectedVM as MailFolderVM;
            // When the account node or nothing is selected, OK does nothing and the dialog stays
            // open.
            if (folderVM == null)
                return;

            SelectedFolderVM = folderVM;
            DialogResult = true;
            return;
        }

        private void TreeListView_ShowingEditor(
            object sender, TreeListShowingEditorEventArgs e)
        {
            MailFolderVM folder
                = e.Node.Content as MailFolderVM;

            if (folder == null)
            {
                // Editing is switched off again, so only the rename item can reopen an editor.
                treeListView.AllowEditing = false;
                e.Handled = true;
                e.Cancel = true;
            }
            else
                treeListView.EnableImmediatePosting = true;
        }

        private async void TreeListView_HiddenEditor(
            object sender, TreeListEditorEventArgs e)
        {
            // Turns editing off first, so every way of leaving the editor needs the rename item
            // again.
            treeListView.EnableImmediatePosting = false;
            treeListView.AllowEditing = false;

            MailTreeBaseVM folderVM = e.Node?.Content as MailTreeBaseVM;
            if (folderVM == null)
                return;

            // Both values start empty, so a node that is not a folder compares equal and returns
            // without renaming.
            string editValue = string.Empty;
            string oldFolderName = string.Empty;
            if (folderVM is MailFolderVM folder)
            {
                editValue = folder.Name;
                oldFolderName = folder.Folder.Name;
            }
            if (oldFolderName.Equals(editValue))
                return;

            if (!string.IsNullOrEmpty(editValue))
            {
                // The selection is cleared while the rename is awaited, and the finally block
                // restores it whether the rename succeeds or fails.
                treeListControl.SelectedItem = null;
                try
                {
                    await folderVM.RenameFolderAsync(editValue);
                }
                catch (Exception exception)
                {
                    Logger.Instance.LogError(Logger.Instance.Message(), exception);
                    // On failure, the shown name is reset to the stored name without starting
                    // another update.
                    folderVM.SetNameWithoutUpdate(oldFolderName);
                }
                finally
                {
                    treeListControl.SelectedItem = folderVM;
                }
            }
            else
            {
                // An empty name is rejected by putting the stored name back.
                folderVM.SetNameWithoutUpdate(oldFolderName);
            }
        }

        private void TreeListView_CustomNodeFilter(
            object sender, TreeListNodeFilterEventArgs e)
        {
            // Only account and folder nodes stay visible, and setting Handled skips the default
            // filtering.
            bool isFolder
                = (e.Node is TreeListNode node
                    && node.Content is MailAccountVM)
                || (e.Node is TreeListNode node2
                    && node2.Content is MailFolderVM);
            e.Visible = isFolder;
            e.Handled = true;
        }

        private async void BarNewFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Uses the focused node rather than SelectedVM, and the account node is also accepted
            // as the parent.
            if (!(treeListView.FocusedNode?.Content is MailTreeBaseVM parentVM))
                return;

            string folderName = dDialog.Input("Folder name", Window.GetWindow(this));
            if (string.IsNullOrEmpty(folderName))
                return;

            MailFolderVM folder = await parentVM.CreateFolderAsync(folderName);
            // Selects the new folder so that it is highlighted in the tree.
            treeListControl.SelectedItem = folder;
        }

        private async void BarDeleteFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (treeListView.FocusedNode?.Content is MailFolderVM folder)
            {
                if (!dDialog.Question(this, Local.Assistant.Language.GetMessage("DeleteFolder")))
                    return;

                // The folder is removed through its parent view model, after the user confirms.
                await folder.Parent.DeleteFolderAsync(folder);
            }
        }

        private void BarRename_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (treeListView.FocusedNode is TreeListNode node
                && node.Content is MailFolderVM)
            {
                // This is the only place editing is enabled; ShowingEditor and HiddenEditor handle
                // the rest.
                treeListView.AllowEditing = true;
                treeListView.ShowEditor();
            }
        }

        private void WndWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stores the current size so the constructor of the next window of this type applies
            // it.
            TreeMailFolderManager.MailFoldersWindowSize
                = ActualSize;
        }
    }
}
