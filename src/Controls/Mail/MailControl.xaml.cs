using Jaldevo.App.Windows;
using LanvaNo.Converters;
using LanvaNo.Extensions;
using LanvaNo.Controls.BackgroundTask;
using LanvaNo.Controls.Circulation;
using LanvaNo.Controls.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailControl : UserControl
    {
        private LanvaNo.ViewModel.Mail.MailVM viewModel
        {
            // Throws InvalidCastException if DataContext is set to anything other than a MailVM; a
            // null DataContext yields null.
            get { return (LanvaNo.ViewModel.Mail.MailVM)this.DataContext; }
        }

        private EventHandler<VisibleMode> visibleModeChanged;

        #region [Control Width]

        private bool isDragging;
        private bool allowDragging;
        public double MailContentPartWidth => this.mvcMailListAndViewerControl.ActualWidth;

        #endregion

        public VisibleMode VisibleMode { get; private set; }

        public event EventHandler<VisibleMode> VisibleModeChanged
        {
            add { this.visibleModeChanged += value; }
            remove { this.visibleModeChanged -= value; }
        }

        public static DependencyProperty ProjectVMProperty =
            DependencyProperty.Register("ProjectVM", typeof(ProjectVM), typeof(MailControl));

        public ProjectVM ProjectVM
        {
            get => (ProjectVM)GetValue(MailControl.ProjectVMProperty);
            set => SetValue(MailControl.ProjectVMProperty, value);
        }

        public static DependencyProperty CirculationVMProperty =
            DependencyProperty.Register(StringResourceLoader.GetString(61601), typeof(CirculationVM), typeof(MailControl));

        public CirculationVM CirculationVM
        {
            get => (CirculationVM)GetValue(MailControl.CirculationVMProperty);
            set => SetValue(MailControl.CirculationVMProperty, value);
        }

        public static readonly DependencyProperty SignInVMProperty =
            DependencyProperty.Register(StringResourceLoader.GetString(61571), typeof(SignInVM), typeof(MailControl));

        public SignInVM SignInVM
        {
            get => (SignInVM)GetValue(MailControl.SignInVMProperty);
            set => SetValue(MailControl.SignInVMProperty, value);
        }

        private DispatcherTimer mailAccountSynchronizeTimer;
        private DispatcherTimer projectRelatedDataSynchronizeTimer;

        public MailControl()
        {
            InitializeComponent();

            // Timers and saved grid sizes are skipped in the designer, where they would run
            // against no real data.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.InitializeMailAccountSynchronizeTimer();
                #if PROJECTCONTROL
                this.InitializeProjectRelatedDataSynchronizeTimer();
#endif
                this.LoadGridLength();
            }
        }

        private void UcControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the previous view model before hooking the new one, so a replaced
            // DataContext stops driving this control and no handler is added twice for the same
            // instance.
            if (e.OldValue is LanvaNo.ViewModel.Mail.MailVM oldViewModel)
            {
                oldViewModel.FolderSelectStepChanged -= MailVM_FolderSelectStepChanged;
                oldViewModel.FolderFocusRequested -= MailVM_FolderFocusRequested;
            }

            if (e.NewValue is LanvaNo.ViewModel.Mail.MailVM newViewModel)
            {
                newViewModel.FolderSelectStepChanged += MailVM_FolderSelectStepChanged;
                newViewModel.FolderFocusRequested += MailVM_FolderFocusRequested;
            }
        }

        private void MailVM_FolderFocusRequested(object sender, MailFolderVM folderVM)
        {
            this.mailAccountTreeControl.FocusAccountFolder(folderVM);
        }

        /// <summary>
        /// Runs as async void on the UI thread; an exception thrown by the retry escapes to the
        /// dispatcher rather than to the view model that raised the event. Only the SelectMessage
        /// step is acted on.
        /// </summary>
        private async void MailVM_FolderSelectStepChanged(object sender, string message)
        {
            string messageId;
            switch (message)
            {
                case FolderSelectStep.SelectMessage:
                    // The id is read once, before retrying, so later changes to the folder's value
                    // do not affect this selection.
                    messageId = ((MailFolderVM)sender).SelectMessageIdAfterLoadMessages;

                    await RetrySelect(() => this.mvcMailListAndViewerControl.milcList.SelectMessage(messageId), () => mvcMailListAndViewerControl.milcList.IsFetchingItems());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Retries a message selection that can fail while the list is still loading. Each attempt
        /// first waits in 500 ms steps for as long as isManipulated reports true, then tries select
        /// once; a true result ends the loop at once. After a false result it waits 1500 ms before
        /// the next attempt. With the default maxCount of 10 that is at most ten select calls and
        /// at least 13.5 s of fixed delay, not counting time spent waiting on manipulation. If
        /// every attempt fails, the method returns without reporting it.
        /// </summary>
        private async Task RetrySelect(Func<bool> select, Func<bool> isManipulated, int maxCount = 10)
        {
            int count = 0;
            while (count < maxCount)
            {
                // This wait is unbounded and does not count toward maxCount, so a list that stays
                // manipulated keeps the loop here indefinitely.
                while (isManipulated())
                {
                    await Task.Delay(500);
                }

                if (select())
                {
                    return;
                }

                await Task.Delay(1500);
                count++;
            }
        }

        public void LoadGridLength()
        {
            this.FirstTreeRowDefinition.LoadGridLength(StringResourceLoader.GetString(61635));
            this.MailColumnDefinition0.LoadGridLength(StringResourceLoader.GetString(61626));
            this.SecondTreeRowDefinition.LoadGridLength(StringResourceLoader.GetString(61584));
            this.ThirdTreeRowDefinition.LoadGridLength(StringResourceLoader.GetString(61516));
        }

        public bool HasAnyFocusedItem()
        {
            return this.mailAccountTreeControl.HasAnyFocusedItem() ||
#if PROJECTCONTROL
                this.projectTreeControl.HasFocusedItem() ||
#endif
                this.circulationTreeControl.HasAnyFocusedItem();
        }

        public bool FocusToFirstAccountInbox()
        {
            return this.mailAccountTreeControl.FocusToFirstAccountInbox();
        }

        public bool FocusToAccountFolder(string accountSid, string folderSid = null)
        {
            return this.mailAccountTreeControl.FocusToAccountFolder(accountSid, folderSid);
        }

        /// <summary>
        /// The project tree is checked before the circulation tree, so when both report a focused
        /// item only the project side is refreshed.
        /// </summary>
        public void ResetFocusedAndSharedItem()
        {
#if PROJECTCONTROL
            if (this.projectTreeControl.HasFocusedItem())
            {
                // A focused project folder takes priority: refresh the project view and stop,
                // without refocusing the tree node.
                var projectFolderVM = this.ProjectVM.FocusedFolder;
                if (projectFolderVM is not null)
                {
                    this.pcProjectControl.DispatchForceRefresh();
                    return;
                }

                var selectedProjectItemVM = this.ProjectVM.SelectedProjectItem;
                // Only project and project-library items move focus back to the selected project
                // node; other item types leave focus unchanged.
                if (selectedProjectItemVM is not null &&
                    (selectedProjectItemVM.ProjectItemTypeCode == ProjectItemTypeDefine.PROJECT ||
                    selectedProjectItemVM.ProjectItemTypeCode == ProjectItemTypeDefine.PROJECT_LIBRARY))
                {
                    this.projectTreeControl.FocusToNode(this.ProjectVM.SelectedProject);
                }
            }
            else
#endif
            if (this.circulationTreeControl.HasAnyFocusedItem())
            {
                this.circulationTreeControl.DispatchForceRefresh();
                this.EmptyControl();
            }
        }

        public async Task SelectFolderMessage(MailFolderVM folderVM, string messageId)
        {
            await TreeViewUtil.SelectFolderAndMessage(this, this.mailAccountTreeControl, folderVM, messageId);
        }

        #region [Mail Functions]
        private void ComposeButton_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            // When a circulation is focused, focus moves to the first account inbox before
            // composing, so the new mail starts from a mail folder context.
            if (this.circulationTreeControl.HasAnyFocusedItem())
            {
                this.FocusToFirstAccountInbox();
            }
            this.ucControl.CommandCreateMail(Window.GetWindow(window), null);
        }
        #endregion

        #region [Circulation Functions]
        private async void NewCirculationButton_Click(object sender, RoutedEventArgs e)
        {
            await this.circulationTreeControl.NewCirculation(this);
        }
        #endregion

        #region [PROJECT Functions]
#if PROJECTCONTROL
        private async void NewProjectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var error = await this.pcProjectControl.CreateProject();
                // Only warnings are shown; other error kinds are not displayed here.
                if (error is not null && error.ErrorKind == ErrorEnum.Warning)
                {
                    MessageWindowHelper.Warning(error.GetErrorMessage());
                }
            }
            catch (Exception)
            {
                // PASS
            }
        }
#endif
        #endregion

#if PROJECTCONTROL
        private void SbSync_Click(object sender, RoutedEventArgs e)
        {
            // No sync is started while the application is in a fatal-error state, but the
            // background task popup is still shown either way.
            if (!NpStates.AppHasFatalError)
            {
                this.RunSyncProject();
            }
            this.mtmcBackgroundTask.Popup(Window.GetWindow(this));
        }

        private void RunSyncProject()
        {
            // The project view model decides whether syncing is allowed; on false nothing is
            // queued.
            if (!this.ProjectVM.CheckSyncProjectData())
            {
                return;
            }

            // Registers the project with the background task control before queuing a full sync of
            // the selected project.
            this.mtmcBackgroundTask.SyncProject(this.ProjectVM);
            this.mtmcBackgroundTask.DoSync(this.ProjectVM.SelectedProject.GetSyncTaskManager(), ProjectSyncType.ALL);
        }

#endif

        #region "ControlKey 와 F 클릭 시 검색창에 포커스"
        private void UcControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
                SearchBox.Focus();
        }
        #endregion

        private void ReceivePopupMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Labels_Click(object sender, RoutedEventArgs e)
        {
            var window = new LabelManagerWindow(true);

            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        private void RuleManager_Click(object sender, RoutedEventArgs e)
        {
            this.OpenRuleManagerWindow();
        }

        /// <summary>
        /// The rules manager on the accounts, the one selected in the tree chosen, else the first
        /// (MailControl.TreeFocus' ShowRuleManager, which stays out, on this program's names).
        /// </summary>
        private void OpenRuleManagerWindow()
        {
            var factory = App.GlobalVM;
            var window = new LanvaNo.Windows.Mail.Rule.RuleManagerWindow(factory, factory.ProjectVM, viewModel.MailAccounts.ToList(), viewModel.SelectedAccount ?? viewModel.MailAccounts.FirstOrDefault());
            window.Owner = Window.GetWindow(this);
            window.Show();
        }

        // The list's menu: the selected mails into a new project or a project, and a rule made from
        // a mail (MailControl.TreeFocus' handlers, on this program's windows).
        private void MvcMailListAndViewerControl_CopyToNewProjectButtonItemClick(object sender, List<MailMessageVM> list)
        {
            var project = App.GlobalVM.ProjectVM;
            var window = new LanvaNo.Windows.Project.ProjectNewWindow(project, project.ProjectFolderVM, new List<MessageBaseVM>(list), Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));

            window.ShowDialog();
        }

        private void MvcMailListAndViewerControl_CopyToProjectButtonItemClick(object sender, List<MailMessageVM> list)
        {
            var window = new LanvaNo.Windows.Project.CopyToProjectWindow(App.GlobalVM.ProjectVM, new List<MessageBaseVM>(list), Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner));

            window.ShowDialog();
        }

        private void MvcMailListAndViewerControl_CreateRuleButtonItemClick(object sender, MailMessageVM messageVM)
        {
            var window = new LanvaNo.Windows.Mail.Rule.RuleEditWindow(messageVM, viewModel.MailAccounts.ToList());

            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }
    }
}
