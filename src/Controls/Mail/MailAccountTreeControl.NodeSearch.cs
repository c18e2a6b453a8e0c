/*
 * Finds tree nodes for mail accounts and folders, lets the user pick a file path before saving an
 * account, checks folder visibility, and copies or moves messages into a folder. Account lookup
 * scans one node collection by account id, while folder lookup walks a node's subtree by full
 * name. The copy and move helpers first load the messages through the owning window, then hand
 * them on: copy to the first message's account, move to the view model's MailManager.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using Ical.Net.DataTypes;
using Jaldevo.Common;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using DataObject = System.Windows.DataObject;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using Cursors = System.Windows.Input.Cursors;
using DevExpress.Mvvm.UI;
using System.Xml.Linq;
using DevExpress.Xpf.Editors;
using DevExpress.XtraRichEdit;
using LanvaNo;
using LanvaNo.Types;

namespace LanvaNo.Controls.Mail
{
    public partial class MailAccountTreeControl : UserControl
    {
        /// <summary>
        /// Scans only the given collection and not child nodes; nodes whose content isn't a
        /// MailAccountVM are skipped, and it returns the first node whose AccountId equals sid, or
        /// null.
        /// </summary>
        internal static TreeListNode FindAccountNode(TreeListNodeCollection nodes, string sid)
        {
            TreeListNode item;
            foreach (var e in nodes)
            {
                item = e;

                MailAccountVM account = item.Content as MailAccountVM;
                if (account == null)
                {
                    continue;
                }


                if (account.AccountId == sid)
                {
                    return item;
                }
            }

            return null;
        }
        /// <summary>
        /// Depth-first: checks this node, then recurses into each child in order, so the first
        /// match top-down wins; null when the subtree has none.
        /// </summary>
        internal static TreeListNode FindFolderNode(TreeListNode node, string sid)
        {
            var target = node.Content as MailFolderVM;
            if (target != null)
            {
                if (target.FullName == sid)
                {
                    return node;
                }
            }

            foreach (var e in node.Nodes)
            {
                var item = FindFolderNode(e, sid);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        internal static async Task SaveAccountAsync(MailAccountVM accountVM)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = StringResourceLoader.GetString(62723);
            var account = accountVM.MailAccount;
            // With CheckFileExists off, the user may type a file that doesn't exist yet, so the
            // open dialog can pick a new save target.
            openFileDialog.CheckFileExists = false;
            openFileDialog.Multiselect = false;
            // With an existing path, the dialog opens at the file's folder with its name filled
            // in.
            if (!string.IsNullOrEmpty(account.FilePath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(account.FilePath);
                openFileDialog.FileName = Path.GetFileName(account.FilePath);
            }
            // On cancel the account's FilePath is left unchanged and nothing is saved.
            if (openFileDialog.ShowDialog() == WinFormsDialogResult.OK)
            {
                // FilePath is set before SaveAsync so the save is given the chosen path.
                account.FilePath = openFileDialog.FileName;

                var task = accountVM.SaveAsync(account, true);
                await task;
            }
        }

        /// <summary>
        /// True as soon as one direct subfolder is visible or reports visible subfolders of its
        /// own; false when there are no subfolders.
        /// </summary>
        internal static bool HasAnyVisibleSubfolder(MailFolderVM folderVM)
        {
            if (folderVM.SubFolders.Any())
            {
                foreach (var subFolder in folderVM.SubFolders)
                {
                    if (subFolder.IsVisible || subFolder.HasVisibleSubfolders)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private async Task CopyMessagesAsync(List<MailMessageVM> mails, MailFolderVM toFolder)
        {
            // Messages are loaded first, with the owning window passed; a null result means
            // nothing is copied.
            var loadedMails = await MailMessageVM.EnsureLoadedAsync(Window.GetWindow(this), mails, true);
            if (loadedMails != null)
            {
                // The first loaded message's account carries out the copy for the whole list.
                await loadedMails.First().AccountVM.CopyMailsAsync(loadedMails, toFolder);
            }
        }

        private async Task MoveMessagesAsync(List<MailMessageVM> mails, MailFolderVM toFolder)
        {
            var loadedMails = await MailMessageVM.EnsureLoadedAsync(Window.GetWindow(this), mails, true);
            if (loadedMails != null)
            {
                // Unlike copy, the move goes through the view model's MailManager rather than a
                // message's account.
                await this.ViewModel.MailManager.MoveMailsAsync(loadedMails, toFolder);
            }
        }
    }
}
