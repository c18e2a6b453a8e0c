/*
 * Handles the mail window's project-tree events and lets the user drag one tree panel (mail
 * account, project or circulation) onto another to swap their places. It also locates the project
 * task linked to a mail, refreshes whichever viewer is active and runs the periodic sync timers.
 * The drag handlers share isDragging and allowDragging: a left-button press decides whether a drag
 * may start, a mouse move starts one DoDragDrop, and a drop swaps the two panels; a button release
 * or a drop resets both flags. StartTimer creates the timers that StopTimer stops, and each
 * project sync tick advances projectRelatedDataCheckedTime.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Microsoft.Web.WebView2.Core;
using Jaldevo.Member.Code;
using LanvaNo.Controls.CalendarManager;
using LanvaNo.Controls.Circulation;
using LanvaNo.Controls.Common;
using LanvaNo.Controls.Project;
using LanvaNo.Extensions;
using LanvaNo.IServices;
using LanvaNo.Model;
using LanvaNo.Services;
using LanvaNo.Services.Circulation;
using LanvaNo.Services.Mail;
using LanvaNo.Services.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Circulation.Folder;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.ProjectTask;
using LanvaNo.ViewModel.Project.ProjectTeam;
using Jaldevo.Model.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Task = System.Threading.Tasks.Task;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailControl : UserControl
    {
        /// <summary>
        /// After a project is created, reloads the projects and selects the entry with the same
        /// ProjectId from the shared AllProjects list. It then clears the mail list and viewer and
        /// points both the in and out project pickers at the event's project instance.
        /// </summary>
        async void ProjectTreeControl_NewProjectCreated(object sender, ProjectItemVM projectItemVM)
        {
            // Awaited first so AllProjects can contain the new project before the lookup; if no
            // entry has that ProjectId, the tree selection is set to null.
            await MessageVM.GetProjects();
            if (AllProjectsVM.Instance.AllProjects.Any(x => x.ProjectId == projectItemVM.ProjectId))
                projectTreeControl.SelectedItemProject = AllProjectsVM.Instance.AllProjects.First(x => x.ProjectId == projectItemVM.ProjectId);
            else
                projectTreeControl.SelectedItemProject = null;
            // The following steps clear the mail viewer state: grid selection, query text, image
            // editing, the page shown in the WebView, both title controls, and the selected folder
            // and message.
            mvcMailListAndViewerControl.mlvOutMailListViewerControl.SelectedItemGridView = null;
            mvcMailListAndViewerControl.queryString = "";
            mvcMailListAndViewerControl.mbImageEditWidthHeight.IsEnabled = false;
            mvcMailListAndViewerControl.WebView21.NavigateToString("");
            mvcMailListAndViewerControl.lbSelectedMessageTitle.Content = "";
            mvcMailListAndViewerControl.tbSelectedMessageTitle.Text = "";
            mvcMailListAndViewerControl.SelectedFolder = null;
            mvcMailListAndViewerControl.SelectedMessage = null;
            mvcMailListAndViewerControl.pcSelectedInProject.SelectedItemProject = projectItemVM;
            mvcMailListAndViewerControl.pcSelectedOutProject.SelectedItemProject = projectItemVM;
        }
        #region "마우스 좌측 버튼"
        /// <summary>
        /// Lets the user move the whole window by dragging the toolbar. WPF's DragMove throws when
        /// the primary button is not down, and any such error is shown in a message box instead of
        /// propagating.
        /// </summary>
        private void ToolBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Window.GetWindow(this).DragMove();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "오류");
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds the AppMsgData view model that matches the step text. For "공유 페이지" it also
        /// loads the folder racks and then resets the rack, folder and circulation selections to
        /// empty view models.
        /// </summary>
        async void ProjectTreeControl_OnProjectSelectStep(object sender, string message)
        {
            if (message == "프로젝트 페이지")
                AppMsgData.ProjectVM = new AppMsgData().GetProjectVM();
            else if (message == "팀원 페이지")
                AppMsgData.ProjectTeamVM = new AppMsgData().GetProjectTeamVM();
            else if (message == "공유 페이지")
            {
                AppMsgData.CirculationVM = new AppMsgData().GetCirculationVM();
                await AppMsgData.CirculationVM.RefreshFolderRacks();
                AppMsgData.CirculationVM.SelectedFolderRackVM = new CirculationFolderRackVM();
                AppMsgData.CirculationVM.SelectedCirculationFolderVM = new CirculationFolderVM();
                AppMsgData.CirculationVM.SelectedCirculationVM = new CirculationVM();
            }

            // Only for the project page with a selected project: teams are loaded, then the
            // control's DataContext is set to the rebuilt ProjectVM so its bindings see the new
            // instance.
            if (message == "프로젝트 페이지" && pcProjectControl.SelectedItemProject is not null)
            {
                await MessageVM.GetProjectTeams();

                pcProjectControl.DataContext = AppMsgData.ProjectVM;
            }
        }
        #region "탭 사이에 겹치는 영역을 어느것으로 드래그"
        /// <summary>
        /// Each press clears isDragging and decides whether a drag may begin. Presses on grid cell
        /// editors (a LightweightCellEditor or an element whose DataContext is EditGridCellData) or
        /// on a ButtonChrome turn dragging off, so editing and button clicks are not turned into
        /// panel drags.
        /// </summary>
        private void TreeBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
            if (e.Source is LightweightCellEditor || (e.Source is FrameworkElement editor && editor.DataContext is EditGridCellData) || e.Source is ButtonChrome)
            {
                SetAllowDragging(false);
            }
            else
            {
                SetAllowDragging(true);
            }
        }
        #region "허용여부"
        /// <summary>
        /// Keeps the local flag and the CanDragQuickWindow of all three tree controls in step, so
        /// they always agree on whether dragging is allowed.
        /// </summary>
        private void SetAllowDragging(bool allowDragging)
        {
            this.allowDragging = allowDragging;
            mailAccountTreeControl.CanDragQuickWindow = allowDragging;
            projectTreeControl.CanDragQuickWindow = allowDragging;
            circulationTreeControl.CanDragQuickWindow = allowDragging;
        }
        #endregion
        /// <summary>
        /// Starts at most one drag per press, because later moves return once isDragging is set. If
        /// the button is not pressed, dragging is not allowed, or the source is not one of the
        /// three tree controls, the drag state is reset instead.
        /// </summary>
        private void TreeBorder_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging) return;
            var mouseButtonState = e.LeftButton;
            if (mouseButtonState != MouseButtonState.Pressed || !allowDragging || !IsValidDraggingElement(e.OriginalSource))
            {
                isDragging = false;
                SetAllowDragging(false);
                return;
            }

            isDragging = true;
            // WPF's DoDragDrop runs until the drop or cancel. The source element is stored under
            // the typeof(FrameworkElement) key, which TreeDrag_Drop reads back.
            DragDrop.DoDragDrop(this, new DataObject(typeof(FrameworkElement), e.OriginalSource), DragDropEffects.Move);
        }
        #region "드래그엔드랍 유효한지 체크"
        /// <summary>
        /// Only the mail account, project and circulation tree controls count as draggable panels.
        /// Any other object, including null, gives false.
        /// </summary>
        private bool IsValidDraggingElement(object element)
        {
            if (element is MailAccountTreeControl || element is ProjectTreeControl || element is CirculationTreeControl)
                return true;
            return false;
        }
        #endregion
        private void TreeBorder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
            SetAllowDragging(false);
        }
        /// <summary>
        /// Swaps two panels only when both the dragged element and the drop target are tree
        /// controls and they are different objects. Dropping a panel onto itself therefore does
        /// nothing.
        /// </summary>
        private void TreeBorder_Drop(object sender, DragEventArgs e)
        {
            var ucCap = e.Data.GetData(typeof(FrameworkElement)) as FrameworkElement;
            var tab = e.OriginalSource as FrameworkElement;
            if (IsValidDraggingElement(ucCap) && IsValidDraggingElement(tab) && ucCap != tab)
            {
                // Both parents are read before either SwitchTreeBorder call, so the second call
                // still receives the dragged panel's original parent.
                var ucCapParent = ucCap.Parent;
                var parentCap = tab.Parent;
                ucCap.SwitchTreeBorder(parentCap);
                tab.SwitchTreeBorder(ucCapParent);
                UpdateTreeLayout();
            }
            // Runs after every drop, valid or not, so the next drag must again be allowed by a
            // fresh press.
            SetAllowDragging(false);
        }
        #endregion
        #region "임의 항목 선택  및 다른 OutlookControl 프로젝트 정보 표시 및 메시지 검색"
        /// <summary>
        /// Opens the project view for projectId and tries to select the task linked to the mail.
        /// Each await fills a control that later steps read: the folder tree, then the comments
        /// list, then the task lists. The final search uses tvSubProjectTaskTreeView and
        /// lstProjectCommentReplyList, so this order must be kept.
        /// </summary>
        public async Task SearchProjectCommentWithMail(int projectId, string mailGuid, string mailSubject)
        {
            #region "com 폴더 선택"
            ActiveTreeIndex = 2;
            AppMsgData.ProjectVM = new AppMsgData().GetProjectVM();
            AppMsgData.ProjectVM.GetSelectedProject(projectId);
            pcProjectControl.InProjectResult();
            await pcProjectControl.GetProjectGroups();
            // Flattens the child folders of every group and takes the first whose ColumnLabel
            // contains "[업무] 업무". The result is null when the folder tree has no ItemsSource.
            var comFolderVM = pcProjectControl.tvProjectFoldersTreeView.ItemsSource == null ? null : (pcProjectControl.tvProjectFoldersTreeView.ItemsSource as IList<ProjectGroupFolderVM>).SelectMany(x => x.ChildFolderVMList).ToList().First(x => x.ColumnLabel.Contains("[업무] 업무"));
            #endregion
            #region "project 메뉴 중 찾기 선택"
            pcProjectControl.SelectedFolderVM = comFolderVM;
            await pcProjectControl.GetProjectComments();
            #endregion
            #region "설정된 검색 기간내 및 mailGuid 로 필터"
            pcProjectControl.SelectedProjectAlarmVM = null;
            await pcProjectControl.GetProjectTasks(projectId, ProjectTaskTypeCode.Progress.ToString(), SearchCondition.Today.ToString());
            // Forces the total-count TextBox to re-read its bound value after the task list
            // reloads.
            pcProjectControl.tbProjectTotalTaskCount.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            var filteredProjectTask = pcProjectControl.ProjectTaskProjectTaskVM.ProjectTasks;
            // Selects the tasks whose ProjectTaskInfo JSON has a ProjectCommentMailAddress equal
            // to mailGuid.
            var mailTasks = filteredProjectTask.Where(x => JsonConvertService.ConvertFromJson<CommentReferenceInfoVM>(x.ProjectTaskInfo).ProjectCommentMailAddress == mailGuid).ToList();
            var ttvms = new List<ProjectTaskProjectTaskVM>();
            foreach (var mailTask in mailTasks)
            {
                var ttvm = new ProjectTaskProjectTaskVM(mailTask.ProjectTaskGuid, 0, false);
                ttvms.Add(ttvm);
            }
            foreach (var item in ttvms)
            {
                filteredProjectTask.Remove(filteredProjectTask.FirstOrDefault(x => x == item));
            }
            pcProjectControl.ProjectTaskProjectTaskVM.ProjectTasks = filteredProjectTask;
            #endregion
            #region "all c 클릭"
            pcProjectControl.tblbtAllTask.IsChecked = true;
            await pcProjectControl.btTaskGetAllProjectTask_Function();
            #endregion
            #region ""
            ProjectTaskView projectTask = null;
            string projectTaskId = String.Empty;
            #region "project task id 찾기"
            // The task search runs only when a subject is given. With an empty or null subject,
            // projectTask stays null and the selection is cleared below.
            if (!string.IsNullOrEmpty(mailSubject))
            {
                InitializeFunc();
                pcProjectControl.ActiveViewType = ProjectActiveViewType.TaskMailMatchedView;
                var selectedProjectTaskVMList = pcProjectControl.tvSubProjectTaskTreeView.ItemsSource as IList<ProjectTaskVM>;
                #region "1. tvSubProject 내 하나의 selectedProjectTaskVMSource.ProjectTaskName 과 mailSubject 일치"
                // First pass: a task matches when its name contains the subject and its info JSON
                // carries a non-empty mail address equal to mailGuid. For example, subject
                // "Weekly" matches the task "Re: Weekly report" if its mail address is mailGuid.
                foreach (var selectedProjectTaskVM in selectedProjectTaskVMList)
                {
                    if (selectedProjectTaskVM.ProjectTaskName.Contains(mailSubject) &&
                        !string.IsNullOrEmpty(JsonConvertService.ConvertFromJson<ProjectCommentInfoVM>(selectedProjectTaskVM.ProjectTaskInfo).ProjectCommentMailAddress) &&
                        JsonConvertService.ConvertFromJson<ProjectCommentInfoVM>(selectedProjectTaskVM.ProjectTaskInfo).ProjectCommentMailAddress == mailGuid)
                    {
                        #region "1.1 task 가 mail 에 의해 생성된 경우"
                        projectTask = await pcProjectControl.GetProjectTask(selectedProjectTaskVM.ProjectTaskGuid);
                        projectTaskId = selectedProjectTaskVM.ProjectTaskGuid;
                        #endregion
                        #region "1.2 task 가 mail 과 연결되어 있는 경우"
                        // Inside a match, a reply comment tagged with the same mail guid replaces
                        // projectTask with the task named by its ResourceId. projectTaskId still
                        // stays the guid of the name-matched task.
                        var selectedProjectComments = pcProjectControl.lstProjectCommentReplyList.ItemsSource as IList<ProjectCommentVM>;
                        var selectedProjectComment = selectedProjectComments.FirstOrDefault(x => !string.IsNullOrEmpty(JsonConvertService.ConvertFromJson<CommentReferenceInfoVM>(x.ProjectCommentInfo).ProjectCommentMailAddress) && JsonConvertService.ConvertFromJson<CommentReferenceInfoVM>(x.ProjectCommentInfo).ProjectCommentMailAddress == mailGuid);
                        if (selectedProjectComment != null)
                            projectTask = await pcProjectControl.GetProjectTask(selectedProjectComment.ResourceId);
                        projectTaskId = selectedProjectTaskVM.ProjectTaskGuid;
                        #endregion
                        break;
                    }
                }
                #endregion
                #region "2. tvSubProject 내 하나의 selectedProjectTaskVMSource.ProjectTaskName 과 mailSubject 일치하지 않음"
                #region "2.1 tvSubProject 내 task 가 mail 에 의해 생성된 경우"
                // Runs only when no task has been found yet, using the same name and mail-address
                // test.
                if (projectTask == null)
                    foreach (var selectedProjectTaskVM in selectedProjectTaskVMList)
                    {
                        if (selectedProjectTaskVM.ProjectTaskName.Contains(mailSubject) &&
                            !string.IsNullOrEmpty(JsonConvertService.ConvertFromJson<ProjectCommentInfoVM>(selectedProjectTaskVM.ProjectTaskInfo).ProjectCommentMailAddress) &&
                            JsonConvertService.ConvertFromJson<ProjectCommentInfoVM>(selectedProjectTaskVM.ProjectTaskInfo).ProjectCommentMailAddress == mailGuid)
                        {
                            projectTask = await pcProjectControl.GetProjectTask(selectedProjectTaskVM.ProjectTaskGuid);
                            projectTaskId = selectedProjectTaskVM.ProjectTaskGuid;
                            break;
                        }
                    }
                #endregion
                #region "2.2 tvSubProject 내 task 가 task 와 mail 과 연결된 경우"  
                // Last fallback: the first reply comment carrying mailGuid. Its ResourceId loads
                // the task, and that task's own guid becomes projectTaskId.
                if (projectTask == null)
                {
                    var selectedProjectComments = pcProjectControl.lstProjectCommentReplyList.ItemsSource as IList<ProjectCommentVM>;
                    var selectedProjectComment = selectedProjectComments.FirstOrDefault(x => !string.IsNullOrEmpty(JsonConvertService.ConvertFromJson<CommentReferenceInfoVM>(x.ProjectCommentInfo).ProjectCommentMailAddress) && JsonConvertService.ConvertFromJson<CommentReferenceInfoVM>(x.ProjectCommentInfo).ProjectCommentMailAddress == mailGuid);
                    if (selectedProjectComment != null)
                    {
                        projectTask = await pcProjectControl.GetProjectTask(selectedProjectComment.ResourceId);
                        projectTaskId = projectTask.ProjectTaskGuid;
                    }
                }
                #endregion
                #endregion
            }
            #endregion
            #region "task 찾음"
            // The task is fetched again by projectTaskId. In the comment case of the first pass,
            // the selected task is therefore the name-matched task, not the one loaded from the
            // comment.
            if (projectTask != null)
            {
                pcProjectControl.SelectedProjectTaskVM = await pcProjectControl.GetProjectTask(projectTaskId);
            }
            #endregion
            #region "task 찾지 못함"
            else
            {
                pcProjectControl.SelectedProjectTaskVM = null;
            }
            #endregion
            #endregion
        }
        #endregion
        #region "ucViewerControl 의 상태 갱신"
        /// <summary>
        /// The work is synchronous; a completed task is returned so callers can await it uniformly.
        /// Modes other than the three listed change nothing.
        /// </summary>
        public Task RefreshSelectedMessage()
        {
            switch (CurrentVisibleMode)
            {
                case VisibleMode.Mail:
                    mvcMailListAndViewerControl.GetSelectedMessage();
                    break;
                case VisibleMode.Project:
                    pcProjectControl.RefreshSelectedMessage();
                    break;
                case VisibleMode.Circulation:
                    ccCirculationControl.RefreshSelectedMessage();
                    break;
                default:
                    break;
            }
            return Task.CompletedTask;
        }
        #endregion
        private void HelpButton_Click(object sender, RoutedEventArgs e) => OpenUrl(_helpButtonUrl);
        /// <summary>
        /// Returns false when IsMailOrCirculationEmpty is true. Otherwise it takes the last account
        /// and folder from the cache for the active tree (index 0 for mail, 1 for circulation) and
        /// returns the result of focusing them. Any other index passes nulls.
        /// </summary>
        public bool TryFocusLastSelectedMailAccountFolder()
        {
            if (!IsMailOrCirculationEmpty())
            {
                var (previousMailAccount, previousMailAccountFolder) = ActiveTreeIndex switch
                {
                    0 => (_mailAccountPriorityCache.LastOnlyMailAccount, _mailAccountPriorityCache.LastMailAccountFolder),
                    1 => (_circulationPriorityCache.LastMailAccount, _circulationPriorityCache.LastMailAccountFolder),
                    _ => (null, null),
                };

                return TryFocusMailAccountFolder(previousMailAccount, previousMailAccountFolder);
            }

            return false;
        }
        /// <summary>
        /// Both timers are WPF DispatcherTimers, so their ticks run on the UI thread every 10
        /// seconds. The checked time is set before the project timer starts, so the first tick
        /// flags only projects changed since startup.
        /// </summary>
        void StartTimer()
        {
            mailAccountSynchronizeTimer = new DispatcherTimer();
            mailAccountSynchronizeTimer.Interval = TimeSpan.FromSeconds(10);
            mailAccountSynchronizeTimer.Tick += MailAccountSynchronizeTimer_Tick;
            mailAccountSynchronizeTimer.Start();
            projectRelatedDataCheckedTime = DateTime.Now;
            projectRelatedDataSynchronizeTimer = new DispatcherTimer();
            projectRelatedDataSynchronizeTimer.Interval = TimeSpan.FromSeconds(10);
            projectRelatedDataSynchronizeTimer.Tick += ProjectRelatedDataSynchronizeTimer_Tick;
            projectRelatedDataSynchronizeTimer.Start();
        }
        /// <summary>
        /// StartTimer must have run first, because this stops the timers it creates.
        /// </summary>
        public void StopTimer()
        {
            mailAccountSynchronizeTimer.Stop();
            projectRelatedDataSynchronizeTimer.Stop();
        }
        async void MailAccountSynchronizeTimer_Tick(object sender, EventArgs e)
        {
        }
        /// <summary>The time up to which project changes have been flagged.</summary>
        DateTime projectRelatedDataCheckedTime;

        /// <summary>
        /// Runs every 10 seconds. A project is flagged for update when its UpdateDate or
        /// TaskUpdateDate is at or after the last pass that checked the projects, so a change
        /// made while a tick was late or skipped is flagged by the next pass.
        /// </summary>
        void ProjectRelatedDataSynchronizeTimer_Tick(object sender, EventArgs e)
        {
            // Returning here leaves projectRelatedDataCheckedTime unchanged, so changes made while
            // there are no projects are still flagged by a later pass.
            if (!Projects.Any())
                return;
            // Resets the interval every tick, keeping it at 10 seconds.
            projectRelatedDataSynchronizeTimer.Interval = TimeSpan.FromSeconds(10);
            // When SelectedAccount may not sync, the checked time also stays put, so changes made
            // during the pause are caught once syncing is allowed again.
            if (!ProjectSyncChecker.CanSynchronize(SelectedAccount))
                return;

            // One timestamp is taken for the whole pass; the next pass flags what changed from
            // this instant on.
            var updateTime = DateTime.Now;
            // The background task receives the current project list before any project in it is
            // marked.
            mtmcBackgroundTask.SetProjectList(Projects);
            // Iterates over a copy so the loop is unaffected if Projects changes during the
            // marking calls.
            foreach (var project in Projects.ToList())
            {
                // Example: if the last pass ran at 10:00:00, a project with UpdateDate 10:00:05 is
                // flagged for update, while a TaskUpdateDate of 09:59:50 is not. The >= also flags
                // a change stamped exactly at the checked time.
                if (project.UpdateDate >= projectRelatedDataCheckedTime)
                    mtmcBackgroundTask.SetSyncType(project, ProjectSyncType.Update);
                if (project.TaskUpdateDate >= projectRelatedDataCheckedTime)
                    mtmcBackgroundTask.SetTaskSyncType(project, ProjectSyncType.Update);
            }
            // updateTime was taken before the loop, so a change stamped while the loop ran is at
            // or after it and is flagged on the next pass.
            projectRelatedDataCheckedTime = updateTime;
        }
    }
}
