using LanvaNo.Model.Login;
using LanvaNo.Dialogs.Alert;
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.Windows.BackgroundTask;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mail.MailTask;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
#if PROJECTCONTROL
using LanvaNo.ViewModel.Project.ProjectTask;
#endif
#if PROJECTCONTROL
using LanvaNo.Model.Project;
#endif
using LanvaNo.Types.Mail;

namespace LanvaNo.Controls.BackgroundTask
{
    /// <summary>
    /// BackgroundTaskMinimizedControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BackgroundTaskMinimizedControl : UserControl
    {
        #region Private Variable
        private int runningTaskCount = 0;
        #endregion

        #region Constructor
        public BackgroundTaskMinimizedControl()
        {
            this.DataContext = BackgroundTaskManagerVM.Instance;
            this.InitializeComponent();
        }
        #endregion

        #region ViewModel
        private BackgroundTaskManagerVM ViewModel => (BackgroundTaskManagerVM)this.DataContext;
        #endregion

        #region Private Method
        private void UcBackgroundTask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowBackgroundTaskManagerWindow();

            // A click opens the manager window. The control hides itself only when nothing is
            // running, and otherwise stays as the busy marker.
            if (!this.ViewModel.IsBusy)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        
        public async Task RunReceiveMail(IList<MailAccountVM> accountVMList)
        {
            List<IBackgroundTaskVM> backgroundTaskList = new List<IBackgroundTaskVM>();
            foreach (MailAccountVM accountVM in accountVMList)
            {
                // Disabled accounts are skipped. If none are enabled, RunTask still runs with an
                // empty array.
                if (accountVM.IsEnabled)
                    backgroundTaskList.Add(accountVM.GetBackgroundTask());
            }

            await this.RunTask(backgroundTaskList.ToArray());
        }

        public async Task<bool> RunSendMail(MailSendVM sendVM)
        {
            MailSendTaskVM mailSendTaskVM = sendVM.GetBackgroundTask();

            await this.RunTask(mailSendTaskVM);

            // Success is read from sendVM, not from the task status. Cancellation is checked
            // before failure, so a cancelled send shows only the cancel alert. Any other ending
            // returns false with no alert.
            if (sendVM.IsSuccessful)
            {
                return true;
            }
            else if (sendVM.IsCanceled)
            {
                MessageAlert.Show(this, "Sending the mail was canceled.");
                return false;
            }
            else if (mailSendTaskVM.Status == BackgroundTaskStatus.Fail)
            {
                MessageAlert.Show(this, "Sending the mail failed.");
            }

            return false;
        }

        public async Task RunDeleteMail(MailAccountVM accountVM, MailFolder mailFolder, List<MailFilter> mailFilterList = null)
        {
            MailDeleteTaskVM mailDeleteTaskVM = accountVM.GetDeleteTaskVM(mailFolder, mailFilterList);

            await this.RunTask(mailDeleteTaskVM);
        }

#if PROJECTCONTROL
        public async Task RunAddMailToProject(ProjectItemVM projectItemVM, IEnumerable<MailMessageVM> mails, bool withThreads, bool? autoReceiveThreadingMail)
        {
            ProjectAddMailTaskVM projectAddMailTaskVM = projectItemVM.Root.GetProjectAddMailToTaskVM(projectItemVM, mails, withThreads, autoReceiveThreadingMail);

            await this.RunTask(projectAddMailTaskVM);
        }

        public async Task RunCopyMailToProject(ProjectItemVM projectItemVM, List<ProjectMessageVM> messages, bool withThreads, bool? autoReceiveThreadingMail)
        {
            ProjectCopyMailTaskVM projectAddMailTaskVM = projectItemVM.Root.GetProjectCopyMailToTaskVM(projectItemVM, messages, withThreads, autoReceiveThreadingMail);

            await this.RunTask(projectAddMailTaskVM);
        }

        public async Task RunDeleteMailFromProject(ProjectVM projectVM, List<ProjectMessageVM> messages)
        {
            ProjectRemoveMailTaskVM projectDeleteMailTaskVM = projectVM.GetProjectDeleteMailTaskVM(messages);

            await this.RunTask(projectDeleteMailTaskVM);
        }

        public async Task RunSyncProject(ProjectVM projectVM)
        {
            ProjectSynchronizeTaskVM projectSynchronizeTaskVM = projectVM.GetProjectSynchronizeTaskVM();

            await this.RunTask(projectSynchronizeTaskVM);
        }

        public async Task RunSyncProjectMail(ProjectItemVM projectItemVM, ProjectSyncType projectSyncType = ProjectSyncType.All)
        {
            await this.RunTask(projectItemVM.Root.GetProjectMailSynchronizeTaskVM(projectItemVM, projectSyncType));
        }

        public async Task RunSyncProjectComment(ProjectItemVM projectItem, ProjectSyncType projectSyncType = ProjectSyncType.All)
        {
            await this.RunTask(projectItem.Root.GetProjectCommentSynchronizeTaskVM(projectItem, projectSyncType));
        }

        public static void UploadSharedProjectComment(ProjectItemVM projectItemVM)
        {
            // Only a Shareholder role uploads. The call is fire-and-forget, so its errors are not
            // seen here.
            if (projectItemVM.Project.Role == ProjectRole.Shareholder)
            {
                LoginUserInfo myInfo = MessageAgentLogin.Instance.UserInfo;
                _ = ProjectDataController.SendProjectCommentDataWithUploadFile(myInfo,projectItemVM, ProjectSyncType.UploadFile);
            }
        }

        public async Task RunSyncProjectMailAndComment(ProjectItemVM projectItemVM, ProjectSyncType projectSyncType = ProjectSyncType.All)
        {
            // Mail sync comes before comment sync for each item, and both go in one RunTask call,
            // so they count as a single busy period.
            List<IBackgroundTaskVM> backgroundTasks = new()
            {
                projectItemVM.Root.GetProjectMailSynchronizeTaskVM(projectItemVM, projectSyncType),
                projectItemVM.Root.GetProjectCommentSynchronizeTaskVM(projectItemVM, projectSyncType)
            };

            await this.RunTask(backgroundTasks.ToArray());
        }

        public async Task RunSyncProjectMailAndComment(List<ProjectItemVM> projectItemVMList, ProjectSyncType projectSyncType = ProjectSyncType.All)
        {
            List<IBackgroundTaskVM> backgroundTasks = new();

            foreach (var projectItemVM in projectItemVMList)
            {
                backgroundTasks.Add(projectItemVM.Root.GetProjectMailSynchronizeTaskVM(projectItemVM, projectSyncType));
                backgroundTasks.Add(projectItemVM.Root.GetProjectCommentSynchronizeTaskVM(projectItemVM, projectSyncType));
            }

            await this.RunTask(backgroundTasks.ToArray());
        }
#endif

        /// <summary>
        /// Shared runner for every public Run* method. The taskbar indicator stays busy while any
        /// call is still awaiting, and the control is hidden again only after the work has settled.
        /// </summary>
        private async Task RunTask(params IBackgroundTaskVM[] backgroundTaskVMList)
        {
            var busy = this.ViewModel.Run(backgroundTaskVMList.ToList());
            // When the view model hands back an already completed task, the work is awaited for
            // its result or exception and the method returns. The counter, the taskbar state and
            // the visibility are left untouched.
            if (busy.IsCompleted)
            {
                await busy;
                return;
            }

            // The increment comes before the try so that the finally block always pairs one
            // decrement with this one increment, even if showing the window or awaiting throws.
            IncrementRunningTaskCount();

            try
            {
                this.Visibility = Visibility.Visible;

                if (!MessageAgentLogin.CheckMessageAgentDevice())
                    this.ShowBackgroundTaskManagerWindow();

                await busy;

                // Not awaited on purpose: the three-second wait inside it does not hold up the
                // caller, so RunSendMail can check its result and raise its alert right away.
                _ = RunTasks();
            }
            finally
            {
                DecrementRunningTaskCount();
            }

            void IncrementRunningTaskCount()
            {
                // runningTaskCount counts overlapping RunTask calls, not single jobs. A call that
                // passes several jobs adds only one.
                this.runningTaskCount = this.runningTaskCount + 1;

                // Window.GetWindow returns null when the control is not in a window, so this line
                // assumes the control is already hosted.
                var taskbarItemInfo = Window.GetWindow(this).TaskbarItemInfo;
                if (taskbarItemInfo != null)
                {
                    taskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
            }

            void DecrementRunningTaskCount()
            {
                // Only the last overlapping call to finish clears the taskbar state, so a short
                // job that ends early does not clear the indicator while a longer one is still
                // running.
                this.runningTaskCount = this.runningTaskCount - 1;

                if (this.runningTaskCount != 0)
                    return;

                var taskbarItemInfo = Window.GetWindow(this).TaskbarItemInfo;
                if (taskbarItemInfo != null)
                {
                    taskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
            }

            async Task RunTasks()
            {
                // If any job in this batch is checked, the control is left visible and the wait
                // indicator stays up.
                if (backgroundTaskVMList.Any(x => x.IsChecked))
                    return;

                // With nothing running and nothing listed, the control hides at once and skips the
                // delay.
                if (!this.ViewModel.IsBusy && this.ViewModel.HasNoTask)
                {
                    WaitIndicator.Hide();
                    this.Visibility = Visibility.Hidden;
                    return;
                }

                // Failed or unfinished jobs keep the control visible so the user can open the
                // manager and see them.
                if (!this.ViewModel.IsAllCompleted)
                    return;

                // Keeps finished results on screen for three seconds before hiding. IsAllCompleted
                // is read again afterwards because a new job started during the delay makes it
                // false.
                await Task.Delay(TimeSpan.FromSeconds(3));

                if (this.ViewModel.IsAllCompleted)
                {
                    WaitIndicator.Hide();
                    this.Visibility = Visibility.Hidden;
                }
            }
        }

        private void ShowBackgroundTaskManagerWindow()
        {
            BackgroundTaskManagerWindow.ShowWindow(Window.GetWindow(this));
        }
        #endregion
    }
}
