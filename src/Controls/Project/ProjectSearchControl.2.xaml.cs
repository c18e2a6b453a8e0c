using DevExpress.Xpf.Bars;
using Microsoft.Identity.Client;
using Microsoft.Web.WebView2.Wpf;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Project;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectSearchControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectSearchControl : UserControl
    {
        private async void PmlcList_MarkAsUnreadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await SetMessageRead(pmlcList.SelectedMessages, false);
        }

        /// <summary>
        /// One button serves both delete and restore, chosen by the selection, so the toaster text
        /// must follow the branch taken rather than the button pressed.
        /// </summary>
        private async void PmlcList_DeleteButtonItemClick(object sender, EventArgs e)
        {
            var items = pmlcList.SelectedMessages;

            // If any selected message carries a project code the whole selection is sent to
            // restore, even when others lack one; only an all-uncoded selection is deleted.
            if (items.Any(i => i.HasProjectCode))
            {
                var restored = await VMManager.ProjectTrash.RestoreTrashAsync(items);

                if (restored.Succeeded)
                {
                    this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrMessageRestored_Body")?.ToString()));
                }
                else
                {
                    this.ShowToaster(restored);
                }
            }
            else
            {
                var deleted = await VMManager.ProjectTrash.DeleteTrashAsync(items);

                if (deleted.Succeeded)
                {
                    this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrMessageRemoved_Body")?.ToString()));
                }
                else
                {
                    this.ShowToaster(deleted);
                }
            }
        }

        private async void PmlcList_ReplyButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var result = await pmlcList.MessageControl_ReplyButtonClick(this, this.FindTopLevelControl() as LanvaNo.Windows.Project.ProjectMainWindow);

            // A toaster is shown only when the reply was requested; a false result stays silent.
            if (result)
            {
                this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrMessageReplyRequested")?.ToString()));
            }
        }

        private async void PmlcList_ReplyAllButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var result = await pmlcList.MessageControl_ReplyAllButtonClick(this, this.FindTopLevelControl() as LanvaNo.Windows.Project.ProjectMainWindow);

            if (result)
            {
                this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrMessageReplyRequested")?.ToString()));
            }
        }

        private void PmlcList_CopyToNewProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Copying to a new project uses the core preview window while copying to an existing
            // one uses the plain preview window; both take the current selection.
            var window = LanvaNo.Commons.ModalWindow.CreatePreviewControlWindowCore<LanvaNo.Controls.Project.ProjectCopyControl, object>(this, Locale.StringResource.title_project_copy_new, pmlcList.SelectedMessages);

            window.ShowDialog();
        }

        private void PmlcList_CopyToProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = LanvaNo.Commons.ModalWindow.CreatePreviewControlWindow<LanvaNo.Controls.Project.ProjectMoveControl, object>(this, Locale.StringResource.title_project_move, pmlcList.SelectedMessages);

            window.ShowDialog();
        }

        private async void PmlcList_ViewSourceButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = new HttpPageViewWindow
            {
                Owner = this.GetMainWindow()
            };

            // The viewed message is taken from the viewer, not the list selection, so this acts on
            // whatever message is open in the viewer.
            var message = await mivcViewer.CommentMessage();
            var comment = message.FirstProjectComment;

            var commentVM = new ProjectCommentVM(comment, message, false);

            // The access token is passed only when the Outlook message service is enabled;
            // otherwise the window is left without one.
            if (vms.SMSGConfiguration.OutlookMessageServiceEnable)
            {
                window.SetAccessToken(vms.SMSGConfiguration.SmsgAccessToken);
            }

            window.CurrentHttpPageViewWindowType = HttpPageViewWindowType.ProjectBackward;
            window.CurrentProjectGetViewWindowType = ProjectGetViewWindowType.HistoryView;
            window.CurrentProjectHistory = commentVM;
            window.CurrentProjectDetail = commentVM.ProjectDetail;
            // Only the first merge and first view of the first project comment are shown; null
            // lists leave these unset.
            window.CurrentMerge = comment.Merges?.FirstOrDefault();
            window.CurrentView = comment.Views?.FirstOrDefault();

            window.Show();

            // The source window is opened modeless before this control closes, so it outlives the
            // search panel; closing first would leave it without this control as its launcher.
            this.Close();
        }

        private async void PmlcList_ForwardButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await pmlcList.MessageControl_ForwardButtonClick(this, this.FindTopLevelControl() as LanvaNo.Windows.Project.ProjectMainWindow);
        }

        private async void PmlcList_NewLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = new Message.Windows.Control.ProjectLabelNewWindow
            {
                Owner = this.GetMainWindow()
            };

            var result = window.ShowDialog();

            // A dialog result of false or null both mean the label dialog was dismissed, so no
            // label is added.
            if (true != result)
            {
                return;
            }

            var messages = pmlcList.SelectedMessages;

            // With an empty selection nothing is sent and no toaster appears, even after a label
            // was created.
            if (messages.Any())
            {
                var added = await VMManager.Project.AddLabelWithMessages(window.VM.Content, messages);

                if (added.Succeeded)
                {
                    // 완료 토스터
                    this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrProjectLabelAddPopupText")?.ToString()));
                }
                else
                {
                    this.ShowToaster(added);
                }
            }
        }

        private async void PmlcList_ApplyLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = LanvaNo.Commons.ModalWindow.CreateSelectWindow<LanvaNo.Controls.Project.ProjectLabelList, ProjectLabelVM>(this, FindResource("StrProjectLabelsSelectWindowTitle")?.ToString(), b =>
            {
                // The selected messages are handed to the label list while the window is built, so
                // the selection is read at that moment, not when a label is chosen.
                var result = b.ProjectLabelManageControl.SetWithMessages(pmlcList.SelectedMessages);
            });

            window.ShowDialog();
        }

        private async void PmlcList_RemoveFromAllLabelsButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var messages = pmlcList.SelectedMessages;

            // An empty selection skips the request and shows nothing.
            if (messages.Any())
            {
                var removed = await VMManager.Project.RemoveAllLabelsWithMessages(messages);

                if (removed.Succeeded)
                {
                    // 완료 토스터
                    this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrProjectRemoveLabelFromMessagesDone")?.ToString()));
                }
                else
                {
                    this.ShowToaster(removed);
                }
            }
        }

        private async void PmlcList_RemoveFromLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = new Message.Windows.Control.ProjectLabelRemoveWindow
            {
                Owner = this.GetMainWindow()
            };

            window.ShowDialog();

            // The remove window reports its outcome through its view model rather than the dialog
            // result, so a cancelled window must leave Result not succeeded.
            if (true != window.VM.Result.Succeeded)
            {
                return;
            }

            var messages = pmlcList.SelectedMessages;

            if (messages.Any())
            {
                var removed = await VMManager.Project.RemoveLabelWithMessages(window.VM.ProjectLabel, messages);

                if (removed.Succeeded)
                {
                    // 완료 토스터
                    this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrProjectRemoveLabelFromMessagesDone")?.ToString()));
                }
                else
                {
                    this.ShowToaster(removed);
                }
            }
        }

        private void MivcViewer_BackwardButtonClick(object sender, EventArgs e)
        {
            this.ClosePageOrWindow();
        }

        /// <summary>
        /// Backspace 버튼 처리
        /// </summary>
        public void HandleBackButton()
        {
            // Only the right-only layout hides the list behind the viewer; in other layouts both
            // stay visible, so Backspace does nothing there.
            if (currentLayoutOption == LayoutOption.RightOnly)
            {
                pmlcList.Visibility = Visibility.Visible;

                mivcViewer.Visibility = Visibility.Collapsed;
            }
        }

        private void PilcList_NewProjectButtonClick(object sender, EventArgs e)
        {
            var projectWindow = LanvaNo.Commons.ModalWindow.CreateWindow<LanvaNo.Windows.Project.ProjectNewWindow>(this, new ProjectVM());

            // The new project is announced only when the dialog returns true; cancelling raises no
            // event.
            if (true == projectWindow.ShowDialog())
            {
                newProjectCreatedHandler?.Invoke(this, new ProjectItemVM(projectWindow.ViewModel.Content));
            }
        }

        /// <summary>
        /// Comment를 저장하면 발생
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="comment"></param>
        private void PcpcCommentPreview_CommentSaved(object sender, Types.Project.ProjectComment comment)
        {
            this.ShowToaster(new MessageBoxResult(true, null, FindResource("StrMessageSent")?.ToString()));
        }

        private async void SbCancelSearch_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the load may throw if nothing is loading; the failure is swallowed so
            // cancelling never surfaces an error.
            try
            {
                pmlcList.MessagesStopLoading();
            }
            catch { }
        }

        private async void PfleProjectFilter_Search(object sender, EventArgs e)
        {
            // Each filter change reruns the whole search and refreshes all results.
            await VMManager.ProjectSearch.SearchAllRefreshAsync();
        }
    }
}
