/*
 * Shows a list of project messages in a hosted list control and relays that control's actions to
 * the window's owner. The constructor hands the caller's collection and remove flag to the list
 * control, then positions the window. Double-clicking an item opens that mail in a new window,
 * while remove clicks and scrolling are re-raised as this window's own events.
 */
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// ProjectRelatedMailListWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class ProjectRelatedMailListWindow : BaseWindow
    {
        /// <summary>
        /// Raised with this window as sender and the clicked message; the window itself does not
        /// take the message out of the collection.
        /// </summary>
        public event EventHandler<ProjectMessageVM> RemoveButtonClick;
        public event EventHandler<ScrollChangedEventArgs> ScrollChanged;
        public ProjectRelatedMailListWindow(WindowPosition windowPosition,
                                      ObservableCollection<ProjectMessageVM> messageList,
                                      bool allowRemove)
        {
            InitializeComponent();

            // Recorded after InitializeComponent has built the content and before
            // SetWindowPosition runs.
            this.DefaultSize = this.ActualSize;
            this.pilcMailList.MessageList = messageList;
            this.pilcMailList.AllowRemoveBarButton = allowRemove;

            this.SetWindowPosition(windowPosition);
        }

        private async void PilcMailList_MailItemDoubleClick(object sender, ProjectMessageVM projectMessageVM)
        {
            // Because this is async void, an exception from opening the mail is not caught here and
            // goes up to the dispatcher.
            await MailWindowExtensions.OpenNewWindow(this, projectMessageVM);
        }

        private void PilcMailList_RemoveBarButtonClick(object sender, ProjectMessageVM projectMessageVM)
        {
            this.RemoveButtonClick?.Invoke(this, projectMessageVM);
        }

        private void PilcMailList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The original sender is replaced by this window; with no subscribers the scroll
            // change is dropped.
            this.ScrollChanged?.Invoke(this, e);
        }

        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.WhenWindowSizeChanged();
        }

        private void SbClose_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }
    }
}
