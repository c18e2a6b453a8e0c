using DevExpress.Xpf.Bars;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;
using Jaldevo.App.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
            await Task.WhenAll(pmlcList.SelectedItems.Select(m => m.SetSeenAsync(false)));
        }

        /// <summary>
        /// The selected mails leave their projects (each its own) and the found mails.
        /// </summary>
        private async void PmlcList_DeleteButtonItemClick(object sender, EventArgs e)
        {
            var items = pmlcList.SelectedItems;

            foreach (var project in items.GroupBy(i => i.ProjectItemVM))
            {
                await ProjectVM.RemoveMailsAsync(project.Key, project);
            }
            items.ForEach(i => SearchVM.SearchMailList.Remove(i));
        }

        private async void PmlcList_ReplyButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), pmlcList.SelectedMessageVM, false);
        }

        private async void PmlcList_ReplyAllButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), pmlcList.SelectedMessageVM, true);
        }

        private void PmlcList_CopyToNewProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Both copies take the current selection.
            var window = new ProjectNewWindow(ProjectVM, ProjectVM.ProjectFolderVM, pmlcList.SelectedItems.Cast<MessageBaseVM>().ToList(), Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));

            window.ShowDialog();
        }

        private void PmlcList_CopyToProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var window = new CopyToProjectWindow(ProjectVM, pmlcList.SelectedItems.Cast<MessageBaseVM>().ToList(), Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));

            window.ShowDialog();
        }

        private async void PmlcList_ViewSourceButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // The viewed message is taken from the viewer, not the list selection, so this acts on
            // whatever message is open in the viewer (none: nothing is shown).
            await MailWindowExtensions.ViewSource(Window.GetWindow(this), mivcViewer.DataContext as MessageBaseVM);
        }

        private async void PmlcList_ForwardButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await Window.GetWindow(this).ForwardAsync(pmlcList.SelectedMessageVM);
        }

        private async void PmlcList_NewLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var messages = pmlcList.SelectedItems;

            // With an empty selection no label is made.
            if (messages.Any())
            {
                await MailWindowExtensions.ApplyNewLabel(Window.GetWindow(this), messages);
            }
        }

        private async void PmlcList_ApplyLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // The label menu's entry carries its label.
            if (e.Item?.Tag is Types.Mail.MailLabel label)
            {
                await MailWindowExtensions.ApplyLabel(Window.GetWindow(this), pmlcList.SelectedItems, label);
            }
        }

        private async void PmlcList_RemoveFromAllLabelsButtonItemClick(object sender, ItemClickEventArgs e)
        {
            var messages = pmlcList.SelectedItems;

            // An empty selection skips the request and shows nothing.
            if (messages.Any())
            {
                await MailWindowExtensions.RemoveFromAllLabels(Window.GetWindow(this), messages);
            }
        }

        private async void PmlcList_RemoveFromLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // The label menu's entry carries its label.
            if (e.Item?.Tag is not Types.Mail.MailLabel label)
            {
                return;
            }

            var messages = pmlcList.SelectedItems;

            if (messages.Any())
            {
                await MailWindowExtensions.RemoveFromLabel(Window.GetWindow(this), label, messages);
            }
        }

        private void MivcViewer_BackwardButtonClick(object sender, EventArgs e)
        {
            this.HandleBackButton();
        }

        /// <summary>
        /// Backspace 버튼 처리
        /// </summary>
        public void HandleBackButton()
        {
            // Only the single layout hides the list behind the viewer; in other layouts both
            // stay visible, so Backspace does nothing there.
            if (currentLayoutOption == LayoutOption.Single)
            {
                pmlcList.Visibility = Visibility.Visible;

                mivcViewer.Visibility = Visibility.Collapsed;
            }
        }

        private void PilcList_NewProjectButtonClick(object sender, EventArgs e)
        {
            var projectWindow = new ProjectNewWindow(ProjectVM, ProjectVM.ProjectFolderVM, null, Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));

            // The new project is announced only when the dialog returns true; cancelling raises no
            // event.
            if (true == projectWindow.ShowDialog())
            {
                newProjectCreatedHandler?.Invoke(this, projectWindow.ProjectItemVM);
            }
        }

        /// <summary>
        /// Comment를 저장하면 발생
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="comment"></param>
        private void PcpcCommentPreview_CommentSaved(object sender, Types.Project.ProjectComment comment)
        {
        }

        private async void PfleProjectFilter_Search(object sender, EventArgs e)
        {
            // Each filter change reruns the whole search and refreshes all results.
            await SearchVM.SearchAsync(pfleProjectFilter.Filters);
        }
    }
}
