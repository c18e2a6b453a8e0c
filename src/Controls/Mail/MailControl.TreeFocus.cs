/*
 * Manages the three navigation trees (mail accounts, projects, circulation) and the content panel
 * shown for each, along with the rule manager and the mail list buttons. A focus change in any
 * tree goes through ChangeVisibleMode. That method shows only the content control for the chosen
 * mode, clears focus in the other trees, stores CurrentVisibleMode and raises visibleModeChanged.
 * The public SelectProject methods switch to project mode and focus the requested project before
 * loading its list. The reply, forward and delete buttons act on the mail that is currently shown
 * or focused.
 */
using DevExpress.Office.Model;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.RichEdit;
using Ical.Net.Serialization;
using LanvaNo.Bindings;
using LanvaNo.Collection;
using LanvaNo.Controls.Circulation;
using LanvaNo.Converters.Project;
using LanvaNo.Core.Application;
using LanvaNo.Core.Internet.Mail;
using LanvaNo.Core.Utils;
using LanvaNo.Types.Project;
using LanvaNo.Types.View;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Mail.Rule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailControl.xaml
    /// </summary>
    public partial class MailControl : UserControl
    {
        #region ShowRuleManager

        private void ShowRuleManager()
        {
            var mailAccountVMs = ViewModel.MailAccountVMs;
            // The rule manager only receives accounts the current user owns.
            var ownedMailAccountVMs = mailAccountVMs.Where(vm => vm.IsOwner).ToList();

            var focusedTreeMailAccountVM = ViewModel.FocusedMailAccountVM;

            MailAccountVM focusedMailAccountVM;

            // If no account is focused, or CanEditRules is false or null, the first owned account
            // is used instead. That is null when the user owns no account.
            if (focusedTreeMailAccountVM?.CanEditRules != true)
            {
                focusedMailAccountVM = ownedMailAccountVMs.FirstOrDefault();
            }
            else
            {
                focusedMailAccountVM = ViewModel.FocusedMailAccountVM;
            }
            
            var window = new RuleManagerWindow(ViewModel.CurrentUser, MessageApp, ownedMailAccountVMs, focusedMailAccountVM);

            window.SetAppOwner(Window.GetWindow(this));
            window.Saved += RuleEditWindow_OnSaved;
            window.Show();
        }

        private void RuleEditWindow_OnSaved(object sender, EventArgs e)
        {
            // Saved events from senders that are not a RuleEditWindow are ignored.
            var window = sender as RuleEditWindow;

            if (window is null)
                return;

            var mailAccountVM = window.MailAccountVM;
            var focusedTreeMailAccountVM = ViewModel.FocusedMailAccountVM;

            // A rule saved for an account other than the one focused in the tree leaves the mail
            // list alone.
            if (mailAccountVM != focusedTreeMailAccountVM)
                return;

            // SelectedWhenCreated and SaveAndNew must both be exactly true; false or null stops
            // here.
            if (window.SelectedWhenCreated != true)
                return;

            if (window.SaveAndNew != true)
                return;

            var mailFolderVM = mailAccountVM.FocusedOrDefaultMailFolderVM();

            if (mailFolderVM is null)
                return;

            // Only a folder that is already loaded is unloaded and refreshed, so its list is
            // rebuilt after the rule change. Folders not yet loaded are left untouched.
            if (mailFolderVM.MailFolder.IsLoaded != true)
                return;

            mailFolderVM.Unload();
            mailFolderVM.Refresh(null);
        }
        #endregion ShowRuleManager

        #region Splitter Resized

        private void MailAccountTreeControl_FocusedRowChanging()
        {
            // The splitter resize state is cancelled before switching panels, so the new panel
            // starts from the tree's current layout handling.
            CancelSplitterResized();
            ChangeVisibleMode(VisibleMode.MailInbox);
        }

        private void MailAccountTreeControl_FocusedRowClick()
        {
            ViewModel.UnsetSearchMode();
            mvcMailListAndViewerControl.SetArrangeMode();
        }

        private void CancelSearchMode()
        {
            ViewModel.UnsetSearchMode();
            MessageApp.ResetSearch();
            SearchBox.Clear();
        }

        private void ProjectTreeControl_FocusedRowChanging()
        {
            CancelSplitterResized();
            // Any pending project edit is ended before the project panel can be re-shown for
            // another project.
            pcProjectControl.EndEdit();
            ChangeVisibleMode(VisibleMode.Project);
        }

        private void ProjectTreeControl_FocusedRowClick()
        {
            pcProjectControl.SetArrangeMode();
        }

        private void ProjectTreeControl_ProjectNameChanging()
        {
            pcProjectControl.EditProject();
        }

        private void CirculationTreeControl_FocusedRowChanging()
        {
            // While a circulation document is being edited, the focus change is refused by
            // clearing the tree's focused row, and the visible panel is not changed.
            if (CirculationManager.EditingDocument != null)
            {
                circulationTreeControl.ClearFocusedRow();
                return;
            }

            CancelSplitterResized();
            ChangeVisibleMode(VisibleMode.Circulation);
        }

        private void CirculationTreeControl_FocusedRowChanged()
        {
            ccCirculationControl.SetCirculationDocumentList();
        }

        private void CirculationTreeControl_FocusedRowClick()
        {
            ccCirculationControl.SetArrangeMode();
        }

        /// <summary>
        /// For example, Project makes pcProjectControl visible and collapses the mail and
        /// circulation panels. It also clears focus in the mail and circulation trees but keeps the
        /// project tree's focus.
        /// </summary>
        private void ChangeVisibleMode(VisibleMode visibleMode)
        {
            mvcMailListAndViewerControl.Visibility = visibleMode == VisibleMode.MailInbox ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            pcProjectControl.Visibility = visibleMode == VisibleMode.Project ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            ccCirculationControl.Visibility = visibleMode == VisibleMode.Circulation ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (visibleMode != VisibleMode.MailInbox)
            {
                mailAccountTreeControl.ClearFocusedRow();
            }
            if (visibleMode != VisibleMode.Project)
            {
                projectTreeControl.ClearFocusedRow();
            }
            if (visibleMode != VisibleMode.Circulation)
            {
                circulationTreeControl.ClearFocusedRow();
            }

            CurrentVisibleMode = visibleMode;

            visibleModeChanged?.Invoke(this, CurrentVisibleMode);
        }

        /// <summary>
        /// A finished splitter drag always triggers SplitterResized.
        /// </summary>
        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SplitterResized();
        }

        private void TreeGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A tree size change only triggers SplitterResized while the resize is not cancelled.
            if (!IsSplitterResizeCanceled)
            {
                SplitterResized();
            }
        }

        #endregion Splitter Resized

        #region Message Read From BackgroundTask
        /// <summary>
        /// Returns true whenever projectId differs from the focused project, even if Selecting
        /// declines. Returns false when that project is already focused.
        /// </summary>
        public async Task<bool> SelectProjectItem(int projectId)
        {
            ChangeVisibleMode(VisibleMode.Project);

            if (projectId != projectTreeControl.FocusedRowProjectUnitId)
            {

                var selecting = await MessageApp.Default.ProjectManager.Selecting(MessageApp, projectId);
                // The tree only moves to the project when the project manager's Selecting returns
                // true.
                if (selecting == true)
                {
                    await projectTreeControl.SelectItem(projectId);
                }
                return true;

            }
            return false;
        }

        public async Task SelectProjectMessage(int projectId, ProjectMessageHeader header)
        {
            ChangeVisibleMode(VisibleMode.Project);

            // Unlike SelectProjectItem, the result of Selecting is not checked, and the tree is
            // always moved to the project.
            if (projectId != projectTreeControl.FocusedRowProjectUnitId)
            {
                await MessageApp.Default.ProjectManager.Selecting(MessageApp, projectId);
                await projectTreeControl.SelectItem(projectId);
            }

            // The message list is set even when the project was already focused.
            await pcProjectControl.ProjectMessageReadControl.SetProjectMessageListByID(header);
        }

        public async Task SelectProjectComment(int projectId, ProjectComment comment)
        {
            ChangeVisibleMode(VisibleMode.Project);

            if (projectId != projectTreeControl.FocusedRowProjectUnitId)
            {
                await MessageApp.Default.ProjectManager.Selecting(MessageApp, projectId);
                await projectTreeControl.SelectItem(projectId);
            }

            // The comment list is located by the comment's IndexType.Num and IndexValue.Number.
            await pcProjectControl.ProjectCommentControl.SetProjectCommentListByID(comment.IndexType.Num, comment.IndexValue.Number);
        }
        #endregion

        public LanvaNo.Controls.BackgroundTask.BackgroundTaskMinimizedControl GetBackgroundTaskMinimizedControl()
        {
            return mtmcBackgroundTask;
        }

        #region MailListButtonClickEvent
        /// <summary>
        /// These async void handlers do nothing when no mail is open in the viewer (ViewVM is
        /// null).
        /// </summary>
        private async void ReplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (mvcMailListAndViewerControl.ViewVM != null)
            {
                await MailReplyWindowsManager.Instance.ShowWaiting(MessageApp, MessageApp.CurrentUser, mvcMailListAndViewerControl.ViewVM, this);
            }
        }
        private async void ReplyAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (mvcMailListAndViewerControl.ViewVM != null)
            {
                await MailReplyAllWindowsManager.Instance.ExecuteWaiting(MessageApp, MessageApp.CurrentUser, mvcMailListAndViewerControl.ViewVM, this);
            }
        }

        private async void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (mvcMailListAndViewerControl.ViewVM != null)
            {
                // Forward is given the owning window, while reply and reply-all are given this
                // control.
                await MailForwardWindowsManager.Instance.ExecuteWaiting(MessageApp, Window.GetWindow(this), MessageApp.CurrentUser, mvcMailListAndViewerControl.ViewVM);
            }
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Delete acts on the message focused in the list, not on ViewVM.
            if (mvcMailListAndViewerControl.FocusedMailMessageVM != null)
            {
                await mvcMailListAndViewerControl.FocusedMailMessageVM.Delete();
            }
        }
        #endregion
    }
}
