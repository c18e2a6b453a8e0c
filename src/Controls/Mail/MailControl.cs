/*
 * Event handlers for a mail view: creating a project and loading its mail, reacting to a project
 * selection step, rebuilding a panel of account buttons when it becomes visible, and dispatching
 * the selected message. The new-project button and the project-created callback both load mail
 * through AddprojectItemAsync and report a false result with the same error message. For
 * dispatching, a selection in the mail list is tried first, and only if it is empty is the project
 * message list used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailControl : UserControl
    {
        /// <summary>
        /// Mail is loaded only when the dialog returns true; because ShowDialog returns a nullable
        /// bool, a null result is treated the same as cancel.
        /// </summary>
        private async void NewProjectButton_Click(object sender, RoutedEventArgs e)
        {
            ProjectNewWindow projectNewWindow = new ProjectNewWindow(mailVM, null, null)
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (projectNewWindow.ShowDialog() == true)
            {
                bool result = await AddprojectItemAsync(projectNewWindow.ProjectItemVM.ProjectItem.Key);
                if (!result)
                {
                    ShowErrorMessage("프로젝트 메일 적재 중 오류가 발생했습니다.");
                }
            }
        }

        /// <summary>
        /// Uses the same loading path and error message as the new-project button, for a project
        /// item that is passed in directly.
        /// </summary>
        private async void NewProjectCreated(ProjectItemVM projectItemVM)
        {
            bool result = await AddprojectItemAsync(projectItemVM.ProjectItem.Key);
            if (!result)
            {
                ShowErrorMessage("프로젝트 메일 적재 중 오류가 발생했습니다.");
            }
        }

        /// <summary>
        /// Each guard returns early: the sender must be a ProjectItemVM with a ProjectId, must
        /// differ from the same-item check, must not be the current project, and the message must
        /// equal "ProjectSelectStep" with an ordinal comparison.
        /// </summary>
        private async void OnProjectSelectStep(object sender, string message)
        {
            ProjectItemContext context = new ProjectItemContext();
            context.Owner = this;
            context.projectItemVM = sender as ProjectItemVM;
            if (context.projectItemVM == null)
            {
                return;
            }
            if (!context.projectItemVM.ProjectId.HasValue || context.IsSameProjectItem())
            {
                return;
            }
            if (pcProjectControl.picItem.IsCurrentProject(context.projectItemVM.ProjectId.Value))
            {
                return;
            }
            if (!string.Equals(message, "ProjectSelectStep"))
            {
                return;
            }
            // Passes both context checks as delegates to PollSelectionAsync, with 10 as the last
            // argument.
            await PollSelectionAsync(context.IsSameProjectItem, context.CanShowProjectMessages, 10);
        }

        /// <summary>
        /// The panel is cleared on every visibility change, so hiding it leaves it empty and
        /// showing it rebuilds it from scratch; sender must be a StackPanel.
        /// </summary>
        private async void LoadAccountButtons(object sender, DependencyPropertyChangedEventArgs e)
        {
            StackPanel panel = sender as StackPanel;
            panel.Children.Clear();
            // Stops here when the new value is not a bool or is false.
            if (!(e.NewValue is bool isVisible) || !isVisible)
            {
                return;
            }

            AccountListContext context = new AccountListContext();
            context.Owner = this;
            // Fetches accounts through the dispatcher at Background priority, so the list is built
            // only after higher-priority dispatcher work has run.
            List<MailAccountVM> accounts = await Dispatcher.InvokeAsync(GetMailAccounts, DispatcherPriority.Background);
            context.onlineAccounts = accounts;

            // Panel order is a refresh button, a separator, one button per account, and then, when
            // allowed, a separator and a sync button.
            SimpleButton addButton = new SimpleButton();
            addButton.Content = "   ";
            addButton.Style = (Style)Application.Current.Resources["TranparentButtonStyle"];
            addButton.Click += context.RefreshBackgroundTasks;
            panel.Children.Add(addButton);
            panel.Children.Add(new Separator());

            foreach (MailAccountVM account in context.onlineAccounts)
            {
                // A separate handler per account lets each click carry its own account while
                // sharing one context.
                AccountSyncHandler handler = new AccountSyncHandler();
                handler.Parent = context;
                handler.accountVM = account;
                SimpleButton accountButton = new SimpleButton();
                accountButton.Content = DescriptionUtil.GetMailAccountName(handler.accountVM);
                accountButton.Style = (Style)Application.Current.Resources["TranparentButtonStyle"];
                accountButton.Click += handler.StartAccountBackgroundTask;
                panel.Children.Add(accountButton);
            }

            // The sync button is added only when the config allows changing sync.
            if (ViewModelLocator.Instance.Config.CanChangeSync)
            {
                SimpleButton syncButton = new SimpleButton();
                syncButton.Content = "   ";
                syncButton.Style = (Style)Application.Current.Resources["TranparentButtonStyle"];
                syncButton.Click += SetSyncEnabledAndRefresh;
                panel.Children.Add(new Separator());
                panel.Children.Add(syncButton);
            }
        }

        /// <summary>
        /// Dispatches only the first selected item and passes true as the flag.
        /// </summary>
        private async void DispatchMailMessage(object sender, RoutedEventArgs e)
        {
            MailMessageVM mailMessageVM = mvcMailListAndViewerControl.GetSelectedMailMessages()?.FirstOrDefault();
            if (mailMessageVM != null)
            {
                await MailMessageDispatcher.DispatchAsync(Window.GetWindow(this), mailMessageVM, true);
                return;
            }
            ProjectMessageVM projectMessageVM = pcProjectControl.GetSelectedProjectMessages()?.FirstOrDefault();
            if (projectMessageVM != null)
            {
                await MailMessageDispatcher.DispatchAsync(Window.GetWindow(this), projectMessageVM, true);
            }
        }

        /// <summary>
        /// Follows the same selection order as DispatchMailMessage, but passes false as the flag.
        /// </summary>
        private async void RetryDispatchMailMessage(object sender, RoutedEventArgs e)
        {
            MailMessageVM mailMessageVM = mvcMailListAndViewerControl.GetSelectedMailMessages()?.FirstOrDefault();
            if (mailMessageVM != null)
            {
                await MailMessageDispatcher.DispatchAsync(Window.GetWindow(this), mailMessageVM, false);
                return;
            }
            ProjectMessageVM projectMessageVM = pcProjectControl.GetSelectedProjectMessages()?.FirstOrDefault();
            if (projectMessageVM != null)
            {
                await MailMessageDispatcher.DispatchAsync(Window.GetWindow(this), projectMessageVM, false);
            }
        }
    }
}
