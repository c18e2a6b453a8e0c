using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using DevExpress.Xpf.Bars;

using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectItemControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectItemControl : UserControl
    {
        [SuppressMessage("", "CA2211:필드가 상수가 아니면 비공개 정적 필드로 만듭니다.")]
        public static DependencyProperty ProjectItemVMProperty = DependencyProperty.Register(nameof(ProjectItemVM), typeof(ProjectItemVM), typeof(ProjectItemControl)
            ,new PropertyMetadata(ProjectItemVMChanged));

        public static DependencyProperty RegistrySuffixProperty = DependencyProperty.Register(nameof(RegistrySuffix), typeof(string), typeof(ProjectItemControl));

        public static DependencyProperty SignInVMProperty = DependencyProperty.Register(nameof(SignInVM), typeof(SignInVM), typeof(ProjectItemControl));

        /// <summary>
        /// SearchVMChanged runs each time a new ProjectSearchVM is assigned.
        /// </summary>
        public static DependencyProperty SearchVMProperty = DependencyProperty.Register(nameof(SearchVM), typeof(ProjectSearchVM), typeof(ProjectItemControl)
            ,new PropertyMetadata(SearchVMChanged));

        private void PmlcList_LayoutOptionSelected(object? sender, LayoutOption option)
        {
            ProjectOption.Instance.SetLayout(option);
        }

        /// <summary>
        /// Copying goes through two gates in order: the edit permission check (a warning on
        /// failure), then the project picker, which copies the selected mails.
        /// </summary>
        private async void PmlcList_CopyToProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible(false, pmlcList.SelectedItems)) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "프로젝트 복사", "메일에 질의를 게시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            var ownerWindow2 = Window.GetWindow(this);

            // One picker (it opened a list and a tree picker, one after the other): the project
            // window copies or moves the selected mails into the project chosen there.
            WindowHelper.ShowModalDialog(new CopyToProjectWindow(ProjectVM, pmlcList.SelectedItems.Cast<MessageBaseVM>().ToList(), ownerWindow2.ToWindowPosition(WindowStartupLocation.CenterOwner)));
        }

        /// <summary>
        /// This follows the same gate order as the copy into an existing project; the new project
        /// window asks for the project's name and puts it beside the shown project.
        /// </summary>
        private async void PmlcList_CopyToNewProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible(false, pmlcList.SelectedItems)) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "프로젝트 복사", "메일에 질의를 게시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            var ownerWindow2 = Window.GetWindow(this);
            WindowHelper.ShowModalDialog(new ProjectNewWindow(ProjectVM, ProjectItemVM?.ParentVM, pmlcList.SelectedItems.Cast<MessageBaseVM>().ToList(), ownerWindow2.ToWindowPosition(WindowStartupLocation.CenterOwner)));
        }

        private async void PmlcList_RemoveFromAllLabelsButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (ProjectItemVM is not null)
            {
                // The selected mails lose all their labels. With no ProjectItemVM, nothing is done.
                await Window.GetWindow(this).RemoveFromAllLabels(pmlcList.SelectedItems);
            }
        }

        private async void PmlcList_NewLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (ProjectItemVM is not null)
            {
                await Window.GetWindow(this).ApplyNewLabel(pmlcList.SelectedItems);
            }
        }

        /// <summary>
        /// Three checks run in order. A failed general edit check returns silently, a missing label
        /// permission on the selected mails shows a warning, and a project the user may not change
        /// returns silently.
        /// </summary>
        private async void PmlcList_ApplyLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible()) == false)
            {
                return;
            }

            if ((await IsLabelEditPossible(pmlcList.SelectedItems)) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "레이블 강조표시 적용", "레이블을 강조 표시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (this.ProjectItemVM.CanEdit == false)
            {
                return;
            }
            // The clicked label (its menu item's Tag) goes on the selected mails.
            await Window.GetWindow(this).ApplyLabel(pmlcList.SelectedItems, e.Item.Tag as MailLabel);
        }

        private async void PmlcList_RemoveFromLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible()) == false)
            {
                return;
            }

            if ((await IsLabelEditPossible(pmlcList.SelectedItems)) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "레이블 강조표시 해제", "레이블을 강조 표시를 해제하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (this.ProjectItemVM.CanEdit == false)
            {
                return;
            }

            // The clicked label comes off the selected mails (it set no action at all).
            await Window.GetWindow(this).RemoveFromLabel(e.Item.Tag as MailLabel, pmlcList.SelectedItems);
        }
        /// <summary>The selected mails leave the project (the user's own), as the search view's delete does.</summary>
        private async void PmlcList_DeleteButtonItemClick(object sender, EventArgs e)
        {
            var messages = pmlcList.SelectedItems;
            if (await IsEditPossible(true, messages))
            {
                await ProjectVM.RemoveMailsAsync(ProjectItemVM, messages);
            }
        }

        private async void PmlcList_MarkAsReadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await System.Threading.Tasks.Task.WhenAll(pmlcList.SelectedItems.Select(m => m.SetSeenAsync(true)));
        }

        private async void PmlcList_MarkAsUnreadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await System.Threading.Tasks.Task.WhenAll(pmlcList.SelectedItems.Select(m => m.SetSeenAsync(false)));
        }

        private async void PmlcList_ReplyButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), pmlcList.SelectedMessageVM, false);
        }

        private async void PmlcList_ReplyAllButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), pmlcList.SelectedMessageVM, true);
        }

        private async void PmlcList_ForwardButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await Window.GetWindow(this).ForwardAsync(pmlcList.SelectedMessageVM);
        }

        /// <summary>The source of the mail the viewer shows (none shown: nothing happens).</summary>
        private async void PmlcList_ViewSourceButtonItemClick(object sender, ItemClickEventArgs e)
        {
            await MailWindowExtensions.ViewSource(Window.GetWindow(this), mivcViewer.DataContext as MessageBaseVM);
        }

        /// <summary>A new comment on the project that names the selected mails.</summary>
        private void PmlcList_AddCommentButtonItemClick(object sender, ItemClickEventArgs e)
        {
            ProjectCommentEditWindow.LoadNewComment(Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner), ProjectItemVM, null, pmlcList.SelectedItems.ToArray()).ShowDialog();
        }

        private async void PmlcList_MailItemDoubleClick(object sender, ProjectMessageVM messageVM)
        {
            await MailWindowExtensions.OpenNewWindow(Window.GetWindow(this), messageVM);
        }

        private void MivcViewer_BackwardButtonClick(object? sender, EventArgs e)
        {
            // The preview is only collapsed, so the viewer instance and its state stay in place
            // for the next time it is shown.
            mivcViewer.Visibility = Visibility.Collapsed;
        }

        /// <summary>The back button closes the open mail, as the viewer's own back button does.</summary>
        public void HandleBackButton() => MivcViewer_BackwardButtonClick(this, EventArgs.Empty);

        private void GsMail_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Columns are rebound once, when the splitter drag ends, rather than on every move
            // while dragging.
            pmlcList.BindingColumns(actualWidth: 0);
        }

        public void RefreshSelectedMessage()
        {
            // The refresh runs only when the viewer is loaded, so a viewer that is not in the
            // visual tree is left alone.
            if (mivcViewer.IsLoaded)
            {
                mivcViewer.Refresh();
            }
        }
    }
}
