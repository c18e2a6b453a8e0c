using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// ProjectMailSelectWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectMailSelectWindow : BaseWindow
    {
        private ProjectItemVM projectItemVM;

        public IEnumerable<ProjectMessageVM> SelectedItems { get; private set; }

        public ProjectMailSelectWindow(WindowPosition windowPosition, ProjectItemVM projectItemVM)
        {
            InitializeComponent();

            SizeWindowPosition(windowPosition);

            // The list binds to the project's shared message list, so pages loaded by scrolling
            // appear here and stay in the project view model after the window closes.
            pilcMailList.MessagesSource = projectItemVM.ProjectMessageList;

            this.projectItemVM = projectItemVM;

            pilcMailList.ProjectSource = projectItemVM.ProjectMailSource;

            SetWindowSize(new Size(DefaultWidth, DefaultHeight));
        }

        private void SbSelect_Click(object sender, RoutedEventArgs e)
        {
            // Selection is captured before DialogResult is set, because setting it closes the
            // dialog; on cancel SelectedItems stays null.
            SelectedItems = pilcMailList.GetSelectedItems();
            DialogResult = true;
        }

        private void SbCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void PilcMailList_MailItemDoubleClick(object sender, ProjectMessageVM projectMessageVM)
        {
            await this.OpenProjectMessage(projectMessageVM);
        }

        private async void PilcMailList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //데이터가 새로 로드 가능 상태일때에만 로드함
            int? page = e.GetVerticalOffsetCurrentStartPage(projectItemVM.ProjectMessageList.DefaultPageSize, pilcMailList.AdjustOffsetHeight);
            
            // A null page means the scroll did not reach a page that is due to be loaded, so
            // nothing is requested and scrolling is otherwise ignored.
            if (!page.HasValue)
                return;

            await projectItemVM.GetMoreProjectMessageList(page.Value);
        }

        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetWindowPosition();
        }
    }
}
