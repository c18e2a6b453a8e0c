/*
 * Handles the main window's lifecycle: first layout and rendering, notification clicks that bring
 * the window forward, rules for refusing or turning a close into something else, and stopping
 * background timers. The flags isSignOutClosing, isClosed, isTrayQuit and the task signOutWaitTask
 * are shared by the closing logic and CanHandleRequests. Callers that need loaded data go through
 * CanHandleRequestsAfterLoadingViewModel, which waits for the view model before checking whether
 * requests may still be handled.
 */
using LanvaNo.Automation;
using LanvaNo.Automation.Outlook;
using LanvaNo.Contacts;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Messages;
using LanvaNo.ViewModel.Project;
using Jaldevo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using LanvaNo.Controls.PortalConfiguration;
using LanvaNo.Controls;
using LanvaNo.Statistics;
using LanvaNo.ViewModel.Mma;
using LanvaNo.ViewModel.Versions;
using Jaldevo.Utility;
using LanvaNo.Control.Statistics;
using Jaldevo.App.Windows;
using System.Windows.Threading;

namespace LanvaNo.Windows
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Each shortcut reads through viewModel on every access, so it always reflects the view
        /// model's current sub-view-model.
        /// </summary>
        private SignInVM SignInVM => viewModel.SignInVM;
        private LanvaNo.ViewModel.Mail.MailVM MailVM => viewModel.MailVM;
        private ProjectVM ProjectVM => viewModel.ProjectVM;
        private CirculationVM CirculationVM => viewModel.CirculationVM;
        private LanvaNo.ViewModel.Card.CardVM CardVM => viewModel.CardVM;
        private LanvaNo.ViewModel.Vessel.VesselManagerVM VesselManagerVM => viewModel.VesselManagerVM;
        private LanvaNo.ViewModel.Contacts.ContactVM ContactVM => viewModel.ContactVM;
        private LanvaNo.ViewModel.Mma.MmaVM MmaVM => viewModel.MmaVM;

        public double MailContentPartWidth { get => mailControl.MailContentWidth; }

        /// <summary>
        /// Turns false once a sign-out close has started or the window has been marked closed, and
        /// stays true otherwise.
        /// </summary>
        public bool CanHandleRequests
        {
            get
            {
                if (isSignOutClosing || isClosed == true) 
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Add and remove go straight to the ReadyForMessagesHandler delegate field, so the event
        /// is raised by invoking that field.
        /// </summary>
        public event Action ReadyForMessages
        {
            add { ReadyForMessagesHandler += value; }
            remove { ReadyForMessagesHandler -= value; }
        }

        public event Action DateChanged
        {
            add { DateChangedHandler += value; }
            remove { DateChangedHandler -= value; }
        }

        /// <summary>
        /// Restores a minimized window, opens the Mma window on the given tab for every type except
        /// Chat, then brings this window to the front.
        /// </summary>
        private void MmaVM_NotificationClick(object sender, MmaNotificationClickEventArgs e)
        {
            if(this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }

            if (e.Type != MmaNotificationType.Chat)
            {
                MmaWindowActivator.GetOrCreate(System.Windows.Application.Current.Dispatcher, viewModel.MmaVM.MmaService).OpenWindow(e.TabType, e.TabId);
            }

            Activate();
        }

        private async void ProjectVM_NotificationClick(object sender, ProjectNotificationClickEventArgs e)
        {
            // Set unconditionally, not only when minimized.
            this.WindowState = System.Windows.WindowState.Normal; //Windows tray icon bug (if minimized)
            this.Activate();
            tc.SelectedIndex = (int)GridTab.Project;
            ProjectVM.TreeListVM.ActiveView = e.View;
            // The first node is focused two seconds after the active view is switched, once the
            // handler has already returned to its caller.
            await System.Threading.Tasks.Task.Delay(2000);
            ProjectVM.TreeListVM.View.FocusedNode = ProjectVM.TreeListVM.View.Nodes.FirstNode;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // maximizing the window before content measurement has finished raises the performance issue
            PortalUtility.SizeToWorkAreaIfCurrently(this);
        }

        /// <summary>
        /// Runs once the content is first drawn: it shows the welcome tip, optionally repositions
        /// the window, sets up the portal pages, closes the windows in candilist and starts the
        /// filter and logging packs.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            if (App.Instance != null)
            {
                await PortalUtility.StartTip(this, "Welcome to offiNetpass.");
            }

            if (Set.StartupWindowState != WindowState.Maximized)
            {
                // The column order is saved and the freeze panel is turned off before the window
                // leaves the maximized state and is resized.
                TreeListVM.SaveColumnOrder(ProjectVM.TreeListVM.Columns);
                await ProjectVM.UseFreezePanel(false);

                WindowState = WindowState.Normal;

                // Placed at the top-left corner and sized to the visual work area, so it fills the
                // area without being maximized.
                Left = 0;
                Top = 0;
                Width = PortalUtility.VisualWorkerArea(this).Width;
                Height = PortalUtility.VisualWorkerArea(this).Height;
            }

            ppc.Init(contents: new PageContent(PortalPage.SyncManager, PortalPage.UsersConversion, PortalPage.RelationConversion,
                PortalPage.TagFolderConversion, PortalPage.MessageConversion),
                initialContent: PortalPage.SyncManager, contentTypes: PortalPage.SyncManager);

            if (candilist.Count > 0)
            {
                foreach (Window win in candilist)
                {
                    win.Close();
                }
            }

            rlFilterEnds.Init();
            LogApi.InitPack();
            LogControl.InitPack();
        }

        /// <summary>
        /// Returns false if loading throws. Otherwise it returns CanHandleRequests as read after
        /// the wait, since a sign-out or close may have happened during the await.
        /// </summary>
        private async Task<bool> CanHandleRequestsAfterLoadingViewModel(CirculationCommandKind key)
        {
            if (!viewModel.IsLoaded.IsSet)
            {
                // The wait dialog is shown only when loading is still pending, and the finally
                // block closes it on both success and failure.
                dlg.Wait_Show("Data is loading, please wait.");

                try
                {
                    await viewModel.IsLoaded;
                }
                catch (Exception e)
                {
                    var msg = e.Message;
                    var inner = e.InnerException == null ? "" : $"\n {e.InnerException.Message}";
                    PortalApplication.Logger.LogInformation($"true! {msg}{inner}"
                        + "\n---------------------"
                        + "\n" + e.StackTrace);
                    return false;
                }
                finally
                {
                    dlg.Wait_Close();
                }
            }

            return CanHandleRequests;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TreeListVM.SetSettingsVisibility(this);
        }

        /// <summary>
        /// The checks run in order: running sign-out work, then a sign-out close, then other
        /// windows that are still opening, then minimize-to-tray. Each earlier check returns before
        /// the later ones run.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Except for a sign-out close, closing is refused while the background sign-out work is
            // still running so that work is not cut short.
            if (isSignOutClosing == false && signOutWaitTask != null && signOutWaitTask.IsCompleted == false)
            {
                e.Cancel = true;
                return;
            }
                
            if (isSignOutClosing == true)
            {
                // Marking the window closed makes CanHandleRequests return false from now on.
                PortalApplication.AccountKey = null; // Prevent saving before signing out is finished
                isClosed = true;
                return;
            }

            foreach (var window in this.GetOtherOpenedWindows())
            {
                // If any other window is still opening, the close is cancelled.
                if (PortalUtility.WindowIsOpening(this, window))
                {
                    e.Cancel = true;
                    return;
                }
            }

            // With MinimizeToTray on, a close that did not come from the tray quit only minimizes
            // the window.
            if (isTrayQuit == false && Set.MinimizeToTray == true)
            {
                e.Cancel = true;
                this.WindowState = WindowState.Minimized;
                return;
            }
        }

        private void StopTimers()
        {
            // Prevent re-entrance in the timer callbacks which clears the database connection pool.
            ProjectRegistryManager.ProjectMegaTimer?.Stop();
            AttachManager.InPlaceDownloader_CheckoutExpirationTimer?.Stop();

            dataArbiter?.Stop();
            AalarmSounder.Instance?.Stop();
            AalarmSounder.Instance2?.Stop();

            ThemeManager.Instance?.StopAutoThemeTimer();
            TreeList.NodeBrushConverter.Dispose();
            RoleHomeForm.RoleHomeLogic?.StopTimer();
            VisibilityTable.Instance?.StopTimer();

            WebMail.BrowserTabManager.Shared?.ReleaseAllTabs();
            // Blocks the calling thread for one second after the browser tabs are released, before
            // the schedule note editors are removed.
            Task.Delay(1000).Wait();

            // The schedule manager is found as a parent of the agenda control; if either is
            // missing, nothing is removed.
            var scheduleManagerControl = rcrAgendaControl?.FindParent<Controls.Schedule.ScheduleManagerControl>();
            scheduleManagerControl?.RemoveNoteEditors();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The mail view is refreshed on activation only while the mail button is checked.
            if (SbMail.IsChecked == true)
            {
                RefreshMailView();
            }
        }
    }
}
