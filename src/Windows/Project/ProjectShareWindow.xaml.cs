/*
 * Drives a WPF window for managing how one project is shared. Owners can start or stop sharing,
 * change the link, invite, unshare or transfer users; invitees can accept, reject or leave. The
 * DataContext is the project's share view model. The window listens to property changes on the
 * item view model, on its current ProjectItem and on that item's ShareData, and re-subscribes
 * whenever any of these report a share-related change. Server calls go through
 * loadingDecorator.SetBusyWithAction so a busy indicator covers them. OnClosed sets a flag and
 * unsubscribes from all three sources.
 */
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// ProjectShareWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectShareWindow : BaseWindow
    {
        /// <summary>
        /// Source of the observed project; its Item can be replaced while the window is open, which
        /// is why the item and share data are re-read on changes.
        /// </summary>
        private readonly ProjectItemVM projectItemVM;

        /// <summary>
        /// Yields null if the DataContext is not a ProjectShareVM; every handler below dereferences
        /// it without a check.
        /// </summary>
        private ProjectShareVM ViewModel => this.DataContext as ProjectShareVM;

        /// <summary>
        /// Kept separately from projectItemVM.Item so the exact instances that were subscribed can
        /// be unsubscribed after the item or its share data is swapped.
        /// </summary>
        private ProjectItem observedProject;
        private ProjectShareData observedShareData;

        /// <summary>
        /// Set in OnClosed so that an UpdateOwner already queued on the dispatcher does nothing
        /// once the window is closed.
        /// </summary>
        private bool isClosed;

        public ProjectShareWindow(ProjectItemVM projectItemVM, WindowPosition windowPosition)
        {
            this.projectItemVM = projectItemVM;
            // Assigned before InitializeComponent so that XAML bindings resolve against the share
            // view model from the start.
            this.DataContext = projectItemVM.ProjectVM.ProjectShareVM;
            InitializeComponent();
            windowPosition.ApplyTo(this);
            ViewModel.Initialize(projectItemVM);
            ((System.ComponentModel.INotifyPropertyChanged)projectItemVM).PropertyChanged += this.ProjectOwner_PropertyChanged;
            // Subscribes to the item and share data that are current at construction time.
            ObserveProjectOwner();
        }

        private void ObserveProjectOwner()
        {
            // Detaches the previous subscriptions first, so repeated calls never attach the
            // handler twice to the same object.
            StopObservingProjectOwner();
            ProjectItem projectOwner = projectItemVM.Item;
            this.observedProject = projectOwner;
            // With no project there is no share data to observe, and both fields end up null.
            this.observedShareData = (observedProject == null ? null : observedProject.ShareData);
            if (this.observedProject != null)
            {
                this.observedProject.PropertyChanged += this.ProjectOwner_PropertyChanged;
            }
            if (this.observedShareData != null)
            {
                this.observedShareData.PropertyChanged += this.ProjectOwner_PropertyChanged;
            }
        }

        private void StopObservingProjectOwner()
        {
            ProjectItem projectItem = this.observedProject;
            if (projectItem != null)
            {
                projectItem.PropertyChanged -= this.ProjectOwner_PropertyChanged;
            }
            if (this.observedShareData != null)
            {
                this.observedShareData.PropertyChanged -= this.ProjectOwner_PropertyChanged;
            }
        }

        /// <summary>
        /// One handler serves the item view model, the item and the share data; it reacts only to
        /// these three property names, whichever source raises them.
        /// </summary>
        private async void ProjectOwner_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasShareProject" || e.PropertyName == "ShareData" || e.PropertyName == "SharingStatus")
            {
                // InvokeAsync<Task> yields a DispatcherOperation whose result is the UpdateOwner
                // task; Unwrap waits for that inner task, so the update runs on the UI thread even
                // when the event comes from another thread.
                await Dispatcher.InvokeAsync<Task>(this.UpdateOwner).Task.Unwrap();
            }
        }

        private async Task UpdateOwner()
        {
            if (isClosed)
            {
                return;
            }

            // Re-subscribes because the change may mean Item or ShareData now refer to new
            // objects.
            ObserveProjectOwner();

            // HasShareProject is read before Initialize so the old and new values can be compared.
            bool hasShareProject = ViewModel.HasShareProject;
            ViewModel.Initialize(projectItemVM);
            // A reload happens only when the flag flips; for example, false before and true after
            // Initialize triggers Refresh, while true and true does not.
            if (hasShareProject != ViewModel.HasShareProject)
            {
                await loadingDecorator.SetBusyWithAction(() => ViewModel.Refresh());
            }
        }

        private async void BwProjectShareManager_ContentRendered(object sender, EventArgs e)
        {
            // Appends the project name, giving for example "Share - [Plan]" when the title is
            // "Share" and the name is "Plan".
            Title = string.Concat(Title, " - [", ViewModel.ProjectItemVM.Item.Name, "]");

            try
            {
                // Only for the Sharing status Owner is a Refresh awaited before the message is
                // built.
                if (ViewModel.ProjectItemVM.Item.Sharing == SharingStatus.Owner)
                {
                    await loadingDecorator.SetBusyWithAction(() => ViewModel.Refresh());
                }
                UpdateShareMessage();
            }
            catch (Exception)
            {
                // Closes the window before rethrowing, so a failed load leaves no half-initialised
                // window open.
                Close();
                throw;
            }
        }

        private void UpdateShareMessage()
        {
            // tbResut holds the text that the clipboard button copies, built from the project name
            // and the current ShareUrl.
            tbResut.Text = string.Format(StringResources.ProjectNotifyMessageShareViewerTitleFormat, $"{ViewModel.ProjectItemVM.Item.Name}", ViewModel.ShareUrl);
        }

        private async void SbStartSharing_Click(object sender, RoutedEventArgs e)
        {
            // The message is rebuilt only after ShareStart completes, so it shows the URL produced
            // by starting the share.
            await loadingDecorator.SetBusyWithAction(() => ViewModel.ShareStart());

            UpdateShareMessage();
            // The returned task is discarded, so the sync request runs without being awaited.
            _ = ProjectTask.PostSyncAdd(ViewModel.ProjectItemVM, ProjectTask.ProjectSyncType.Share);
        }

        private void SbEmailToShare_Click(object sender, RoutedEventArgs e)
        {
            // Mail body made from the project name and a copy-link line that embeds ShareUrl.
            string tempString = string.Format(StringResources.ProjectSharingRequestWindowMailFormat,
                 ViewModel.ProjectItemVM.Item.Name,
                 StringResources.ProjectShareWindow_Copy_LinkUrl.Format(ViewModel.ShareUrl)
                 );

            // Line breaks become HTML breaks before the whole body is percent-encoded by
            // Uri.EscapeDataString.
            string htmlString = tempString.Replace("\n", "<br/>");

            // Builds a mailto link with no recipient, only an encoded subject and body, and opens
            // the mail window with a list copy of the configured accounts and this window passed
            // in.
            MailSendWindow.LoadAsMailToLink(App.GlobalVM.MailVM.MailAccounts.ToList(), "mailto:?subject=" + Uri.EscapeDataString(StringResources.Project_Agent_ShareProject_Send_Email_Subject.Format(ViewModel.ProjectItemVM.Item.Name)) + "&body=" + Uri.EscapeDataString(htmlString), this).Show();
        }

        private void SbCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(tbResut.Text);
        }

        private async void SbChangeLinkPageUrl_Click(object sender, RoutedEventArgs e)
        {
            await loadingDecorator.SetBusyWithAction(() => ViewModel.ChangeLinkPageUrl());

            UpdateShareMessage();
        }

        private async void SbStopSharing_Click(object sender, RoutedEventArgs e)
        {
            // The `!= true` check treats both false and null from the confirmation as cancel.
            if (MessageUtils.Confirm(this, StringResources.ProjectShareWindow_Stop_Sharing_Ask) != true)
            {
                return;
            }

            await loadingDecorator.SetBusyWithAction(() => ViewModel.ShareStop());
        }

        private async void SbUnshare_Click(object sender, RoutedEventArgs e)
        {
            List<ProjectSharedUser> list;
            // A null selection is treated like an empty one, so the count check below reports it.
            if (gcGridControl.SelectedItems != null)
            {
                list = gcGridControl.SelectedItems.Cast<ProjectSharedUser>().ToList();
            }
            else
            {
                list = new List<ProjectSharedUser>();
            }

            List<ProjectSharedUser> selectedItems = list;

            //선택된 항목이 없으면 알림
            if (selectedItems.Count == 0)
            {
                new InputInvalidException(StringResources.ProjectShareWindow_No_Selected_Unshare).MsgBox();
                return;
            }

            // The ask dialog is centred on this window; its ShareEndMessage is sent along with the
            // unshare request for the selected user ids.
            ProjectUnshareAskWindow askWindow = new ProjectUnshareAskWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner));

            //Unshare ask window 에서 Cancel 를 누르면 Task 종료
            if (askWindow.ShowDialog() != true)
            {
                return;
            }

            //Unshare ask window 에서 OK 를 누른 상황
            await loadingDecorator.SetBusyWithAction(() => ViewModel.UnshareRange(selectedItems.Select(x => x.Id).ToList(), askWindow.ShareEndMessage));
        }

        private async void SbLeave_Click(object sender, RoutedEventArgs e)
        {
            if (MessageUtils.Confirm(this, StringResources.ProjectShareWindow_Leave_Project_ShareViewer) != true)
            {
                return;
            }

            await loadingDecorator.SetBusyWithAction(() => ViewModel.LeaveShare());

            // Setting DialogResult closes the window after leaving succeeds.
            DialogResult = true;
        }

        private async void SbTransferShareOwner_Click(object sender, RoutedEventArgs e)
        {
            // Only SelectedItem, the single focused selection, is transferred; any other selected
            // rows are ignored.
            if (gcGridControl.SelectedItems.Count == 0)
            {
                new InputInvalidException(StringResources.ProjectShareWindow_No_Selected_Transfer).MsgBox();
                return;
            }

            ProjectSharedUser user = gcGridControl.SelectedItem as ProjectSharedUser;
            if (user == null)
            {
                return;
            }

            // The same ChangeSharedUserState call is used for owner rows in BtnUserAction_Click.
            await loadingDecorator.SetBusyWithAction(() => ViewModel.ChangeSharedUserState(user));
        }

        private void GcGridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            //선택 이벤트 시에만 처리
            if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
            {
                // Rows that do not map to a ProjectSharedUser are left alone.
                if (!(gcGridControl.GetRow(e.ControllerRow) is ProjectSharedUser selectedUser))
                {
                    return;
                }

                //로그인한 사용자 본인은 선택을 취소시킨다.
                if (selectedUser.Id == ViewModel.CurrentUserId)
                {
                    //선택 해제
                    gcGridControl.SelectedItems.Remove(selectedUser);
                }
            }
        }

        private void GcGridControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TableViewHitInfo hit = TvTableView.CalcHitInfo(e.OriginalSource as DependencyObject);
            GridColumn column = hit.Column;
            // A click inside a PreviewColumn cell is marked handled, so the routed event does not
            // reach the grid's own mouse handling; clicks on the column header still pass.
            if (column?.FieldName == "PreviewColumn")
            {
                if (hit.InRowCell)
                {
                    e.Handled = true;
                }
            }
        }

        private async void SbInvite_Click(object sender, RoutedEventArgs e)
        {
            List<ProjectSharedUser> selectedItems;
            if (gcCoworkedGridControl.SelectedItems != null)
            {
                selectedItems = gcCoworkedGridControl.SelectedItems.Cast<ProjectSharedUser>().ToList();
            }
            else
            {
                selectedItems = new List<ProjectSharedUser>();
            }

            if (selectedItems.Count == 0)
            {
                new InputInvalidException(StringResources.ProjectShareWindow_No_Selected_Is_Single).MsgBox();
                return;
            }

            await loadingDecorator.SetBusyWithAction(() => ViewModel.Invite(selectedItems.Select(x => x.Id).ToList()));
        }

        /// <summary>
        /// In the coworker grid, a click in the PreviewColumn cell toggles that row's selection, so
        /// several users can be picked without modifier keys.
        /// </summary>
        private void GcCoworkedGridControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ColumnBase column = tvCoworkedTableView.GetColumnByMouseEventArgs(e);
            int rowHandle = tvCoworkedTableView.GetRowHandleByMouseEventArgs(e);
            if (column == null || !Equals(column.FieldName, "PreviewColumn"))
            {
                return;
            }

            // Negative handles are not data rows and are ignored.
            if (rowHandle < 0)
            {
                return;
            }

            object row = gcCoworkedGridControl.GetRow(rowHandle);

            if (row == null)
            {
                //목록이 비었을 때 클릭이 되지 않도록 한다.
                return;
            }

            //선택 중이면 선택 해제, 선택 해제중이면 선택한다.
            if (gcCoworkedGridControl.SelectedItems.Contains(row))
            {
                gcCoworkedGridControl.SelectedItems.Remove(row);
            }
            else
            {
                gcCoworkedGridControl.SelectedItems.Add(row);
            }
        }

        private async void BtnUserAction_Click(object sender, RoutedEventArgs e)
        {
            // Each row's action button carries a ButtonInfo whose Row is the user it belongs to.
            if ((sender as System.Windows.Controls.Button)?.DataContext is DevExpress.Xpf.Editors.ButtonInfo butttonInfo)
            {
                ProjectSharedUser sharedUser = butttonInfo.Row as ProjectSharedUser;
                if (sharedUser == null)
                {
                    return;
                }

                // Branches by the user: owner rows call ChangeSharedUserState, Active users are
                // unshared after confirmation, Cancel or Reject users are re-invited, and any
                // other state does nothing.
                if (sharedUser.IsOwner)
                {
                    await loadingDecorator.SetBusyWithAction(() => ViewModel.ChangeSharedUserState(sharedUser));
                }
                else if (sharedUser.UserState == LanvaNo.Types.Project.ProjectSharedUser.State.Active)
                {
                    ProjectUnshareAskWindow askWindow = new ProjectUnshareAskWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner));
                    if (askWindow.ShowDialog() != true)
                    {
                        return;
                    }

                    // Unshares just this one user, passing the message entered in the ask dialog.
                    await loadingDecorator.SetBusyWithAction(() => ViewModel.UnshareRange(new List<string> { sharedUser.Id }, askWindow.ShareEndMessage));
                }
                else if (sharedUser.UserState == LanvaNo.Types.Project.ProjectSharedUser.State.Cancel || sharedUser.UserState == LanvaNo.Types.Project.ProjectSharedUser.State.Reject)
                {
                    await loadingDecorator.SetBusyWithAction(() => ViewModel.Invite(new List<string> { sharedUser.Id }));
                }
            }
        }

        /// <summary>
        /// Allows selection only for Active users who are not the owner; an owner row, a Reject row
        /// or a row without a user cannot be selected.
        /// </summary>
        private void TvTableView_CanSelectRow(object sender, DevExpress.Xpf.Grid.CanSelectRowEventArgs e)
        {
            CanSelectRowEventArgs eventArgs = e;
            ProjectSharedUser projectSharedUser = gcGridControl.GetRow(e.RowHandle) as ProjectSharedUser;
            int num;
            if (projectSharedUser != null)
            {
                num = ((projectSharedUser.UserState == LanvaNo.Types.Project.ProjectSharedUser.State.Active && !projectSharedUser.IsOwner) ? 1 : 0);
            }
            else
            {
                num = 0;
            }
            eventArgs.CanSelect = (num != 0);
        }

        private async void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // AcceptShare runs without the busy indicator; only the Refresh that follows is
            // covered by it, and the project sync is then posted without being awaited.
            await ViewModel.ProjectItemVM.ProjectVM.ShareAgent.AcceptShare(ViewModel.ProjectItemVM);

            await loadingDecorator.SetBusyWithAction(() => ViewModel.Refresh());

            _ = ProjectTask.PostSyncAdd(ViewModel.ProjectItemVM, ProjectTask.ProjectSyncType.Project);
        }

        private async void RejectButton_Click(object sender, RoutedEventArgs e)
        {
            await loadingDecorator.SetBusyWithAction(() => ViewModel.RejectShare());
        }

        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new ProjectBackupProgressWindow(ViewModel.ProjectItemVM);
            window.Owner = this;
            window.ShowDialog();
            // If the backup leaves the project Personal, the window is closed with a true result.
            if (ViewModel.ProjectItemVM.Item.Sharing == SharingStatus.Personal)
            {
                this.DialogResult = true;
            }
        }

        private async void SbRefresh_Click(object sender, RoutedEventArgs e)
        {
            await loadingDecorator.SetBusyWithAction(() => ViewModel.Refresh());
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before unsubscribing so that any UpdateOwner already queued on the dispatcher
            // returns immediately.
            isClosed = true;
            ((System.ComponentModel.INotifyPropertyChanged)projectItemVM).PropertyChanged -= this.ProjectOwner_PropertyChanged;
            StopObservingProjectOwner();
            base.OnClosed(e);
        }
    }
}
