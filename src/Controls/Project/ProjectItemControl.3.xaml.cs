using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using DevExpress.Xpf.Bars;

using Jaldevo.App;
using LanvaNo.Converters;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectItemControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectItemControl : UserControl
    {
        [SuppressMessage("", "CA2211:필드가 상수가 아니면 비공개 정적 필드로 만듭니다.")]
        public static DependencyProperty ProjectItemVMProperty = DependencyProperty.Register(nameof(ProjectItemVM), typeof(ProjectItemVM), typeof(ProjectItemControl));

        public static DependencyProperty RegistrySuffixProperty = DependencyProperty.Register(nameof(RegistrySuffix), typeof(string), typeof(ProjectItemControl));

        public static DependencyProperty SignInVMProperty = DependencyProperty.Register(nameof(SignInVM), typeof(SignInVM), typeof(ProjectItemControl));

        /// <summary>
        /// SearchVMChanged runs each time a new ProjectSearchVM is assigned.
        /// </summary>
        public static DependencyProperty SearchVMProperty = DependencyProperty.Register(nameof(SearchVM), typeof(ProjectSearchVM), typeof(ProjectItemControl)
            ,new PropertyMetadata(SearchVMChanged));

        private void PmlcList_LayoutOptionSelected(object? sender, LayoutOption option)
        {
            // The null-forgiving operator assumes this control is always hosted inside a window
            // when a layout is picked.
            ProjectLayoutOptionConverter.LoadLayout(Window.GetWindow(this)!, option);
        }

        /// <summary>
        /// Copying goes through three gates in order: the edit permission check (a warning on
        /// failure), the project picker dialogs, and then the copy itself. Nothing is copied unless
        /// all three pass.
        /// </summary>
        private async void PmlcList_CopyToProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible(false, new List<PmlcVM>())) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "프로젝트 복사", "메일에 질의를 게시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            var ownerWindow2 = Window.GetWindow(this);

            var ret1 = MessageBoxHelper.ShowDialog(ownerWindow2, "프로젝트 선택", "프로젝트를 선택해주세요.", AlertDialogType.SearchProjectList, MessageBoxImage.Question);
            var ret2 = MessageBoxHelper.ShowDialog(ownerWindow2, "프로젝트 선택", "프로젝트를 선택해주세요.", AlertDialogType.SearchProjectTree, MessageBoxImage.Question);

            // The picker's choices are read from the owner window's AlertDialogWindowVM, so these
            // reads have to come after the dialogs have closed.
            var targetSearchTermModel = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.SearchProjectTermModel;
            var isMailAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsMailAdd;
            var isCommentAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsCommentAdd;
            var isMailAttachmentFileAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsMailAttachmentFileAdd;
            var isCommentAttachmentFileAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsCommentAttachmentFileAdd;

            // The copy is abandoned only when both dialogs returned false. If either one was
            // accepted, the method goes on.
            if (ret1 == false && ret2 == false)
            {
                return;
            }

            // A copy needs a chosen target and at least one of mails or comments. The attachment
            // flags on their own never start a copy.
            if (targetSearchTermModel is not null && (isMailAdd || isCommentAdd))
            {
                await MailRepository.Instance.CopyProjectsTo(targetSearchTermModel, isMailAdd, isCommentAdd, isMailAttachmentFileAdd, isCommentAttachmentFileAdd);
            }

        }

        /// <summary>
        /// This follows the same gate order as the copy into an existing project, with a project
        /// title check added after the dialog.
        /// </summary>
        private async void PmlcList_CopyToNewProjectButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible(false, new List<PmlcVM>())) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "프로젝트 복사", "메일에 질의를 게시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            var ownerWindow2 = Window.GetWindow(this);
            var ret = MessageBoxHelper.ShowDialog(ownerWindow2, "새 프로젝트 만들기", "새 프로젝트를 만들겠습니다.", AlertDialogType.NewProject, MessageBoxImage.Question);
            if (ret == false)
            {
                return;
            }

            string? tiString = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.TiString;

            var colorIndex = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.ColorIndex;
            // A title that is empty or only whitespace stops the method before any other choice is
            // read, and the user is told to enter one.
            if (string.IsNullOrWhiteSpace(tiString))
            {
                ret = MessageBoxHelper.ShowDialog(this.ToOwnerWindow(), "새 프로젝트 만들기", "프로젝트 제목을 입력해주세요.", MessageBoxImage.Information);
                return;
            }

            var projectName = tiString;
            var targetSearchTermModel = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.SearchProjectTermModel;
            var isMailAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsMailAdd;
            var isCommentAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsCommentAdd;
            var isMailAttachmentFileAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsMailAttachmentFileAdd;
            var isCommentAttachmentFileAdd = ownerWindow2.ToDataContext<AlertDialogWindowVM>().AlertDialogModel.IsCommentAttachmentFileAdd;

            if (string.IsNullOrWhiteSpace(projectName))
            {
                return;
            }

            // Here only a chosen target is required, and the four include flags are passed on as
            // they are.
            if (targetSearchTermModel is not null)
            {
                await MailRepository.Instance.CopyToNewProject(projectName, colorIndex, targetSearchTermModel, isMailAdd, isCommentAdd, isMailAttachmentFileAdd, isCommentAttachmentFileAdd);
            }
        }

        private async void PmlcList_RemoveFromAllLabelsButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (ProjectItemVM is not null)
            {
                // The chosen action is stored on ItemListVM, and DispatcherRefresh runs after it.
                // With no ProjectItemVM, nothing is set and nothing is refreshed.
                ProjectItemVM.ItemListVM.ActionType = ActionType.ProjectNameDelete;
            }

            ProjectItemVM?.DispatcherRefresh();
        }

        private async void PmlcList_NewLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (ProjectItemVM is not null)
            {
                ProjectItemVM.ItemListVM.ActionType = ActionType.ProjectNameAdd;
            }

            ProjectItemVM?.DispatcherRefresh();

        }

        /// <summary>
        /// Three checks run in order. A failed general edit check returns silently, a missing label
        /// permission shows a warning, and a false IsLabelEditPossible on the data context returns
        /// silently.
        /// </summary>
        private async void PmlcList_ApplyLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible()) == false)
            {
                return;
            }

            if ((await IsLabelEditPossible(new List<PmlcVM>())) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "레이블 강조표시 적용", "레이블을 강조 표시하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (this.ToDataContext<ProjectItemVM>().IsLabelEditPossible == false)
            {
                return;
            }
            if (ProjectItemVM is not null)
            {
                ProjectItemVM.ItemListVM.ActionType = ActionType.Highlight;
            }

            ProjectItemVM?.DispatcherRefresh();
        }

        private async void PmlcList_RemoveFromLabelButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if ((await IsEditPossible()) == false)
            {
                return;
            }

            if ((await IsLabelEditPossible(new List<PmlcVM>())) == false)
            {
                var ownerWindow = Window.GetWindow(this);
                MessageBoxHelper.ShowDialog(ownerWindow, "레이블 강조표시 해제", "레이블을 강조 표시를 해제하는 권한이 필요합니다.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (this.ToDataContext<ProjectItemVM>().IsLabelEditPossible == false)
            {
                return;
            }

            ProjectItemVM?.DispatcherRefresh();
        }
        private void MivcViewer_BackwardButtonClick(object? sender, EventArgs e)
        {
            // The preview is only collapsed, so the viewer instance and its state stay in place
            // for the next time it is shown.
            mivcViewer.Visibility = Visibility.Collapsed;
        }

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
