using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;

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

            SetWindowPosition(windowPosition);

            // The list binds to the project's own message list, which holds all its mails.
            pilcMailList.MessageList = projectItemVM.MessageList;

            this.projectItemVM = projectItemVM;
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
            await MailWindowExtensions.OpenNewWindow(this, projectMessageVM);
        }

        private async void PilcMailList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A project's mails are all in its list (IsAll): scrolling has nothing more to load.
            if (projectItemVM.IsAll)
                return;

            await projectItemVM.FetchAsync(pilcMailList.MessageList.Count);
        }

        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WhenWindowSizeChanged();
        }
    }
}
