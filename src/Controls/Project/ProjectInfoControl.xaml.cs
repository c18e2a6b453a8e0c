/*
 * Code-behind for a panel that shows one project, lets its owner edit the name, remark and three
 * dates in place, and forwards share, backup and owner-change actions to the project's view
 * models. Assigning ProjectItemVM sets AllowEdit and IsProjectOwner from CanEdit, refreshes the
 * remark hint through the owner callback, and starts preloading sharing data. Name and remark
 * edits enter edit mode on GotFocus. On LostFocus they compare the editor text with the project,
 * write it back, await OwnerUpdateAsync, then raise NameChanged or RemarkChanged. Date edits save
 * only while their editor has keyboard focus, so values pushed in by binding are not saved back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Jaldevo.App.Data;
using Jaldevo.App.Windows;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows;
using LanvaNo.Windows.Project;
using Jaldevo.Types;

namespace LanvaNo.Controls.Project;

/// <summary>
/// ProjectInfoControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class ProjectInfoControl
{
    #region Fields

    /// <summary>
    /// Reentrancy guard for the name GotFocus and LostFocus handlers. In LostFocus it stays true
    /// until the awaited save finishes, so name focus events during the save return early.
    /// </summary>
    private bool isHandlingNameFocus;

    #endregion

    #region DependencyProperty y InfoControl Properties

    /// <summary>
    /// Set together with IsProjectOwner whenever ProjectItemVM changes, and required before a name
    /// or remark edit is saved.
    /// </summary>
    public static readonly DependencyProperty AllowEditProperty = DependencyProperty.Register(@"AllowEdit", typeof(bool), typeof(ProjectInfoControl));

    /// <summary>
    /// True while the name editor is active; cleared by the name LostFocus handler and by
    /// CancelEditMode.
    /// </summary>
    public static readonly DependencyProperty EditNameModeProperty = DependencyProperty.Register(@"EditNameMode", typeof(bool), typeof(ProjectInfoControl));

    /// <summary>
    /// Remark counterpart of EditNameMode; the remark LostFocus handler saves only if this was set
    /// by GotFocus.
    /// </summary>
    public static readonly DependencyProperty EditRemarkModeProperty = DependencyProperty.Register(@"EditRemarkMode", typeof(bool), typeof(ProjectInfoControl));

    public static readonly DependencyProperty ProjectItemVMProperty = DependencyProperty.Register(@"ProjectItemVM", typeof(ProjectItemVM), typeof(ProjectInfoControl),
            new PropertyMetadata(null, OnProjectItemVMChanged));

    /// <summary>
    /// Filled from the project on focus; the saved value is read from the editor's Text, not from
    /// this property.
    /// </summary>
    public static readonly DependencyProperty EditNameProperty = DependencyProperty.Register(@"EditName", typeof(string), typeof(ProjectInfoControl));

    public static readonly DependencyProperty EditRemarkProperty = DependencyProperty.Register(@"EditRemark", typeof(string), typeof(ProjectInfoControl));

    /// <summary>
    /// Defaults to expanded and is flipped on each preview mouse-down of the expander element.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(@"IsExpanded", typeof(bool), typeof(ProjectInfoControl),
            new PropertyMetadata(true));

    /// <summary>
    /// Defaults to false; its callback runs only when the value actually changes, and it refreshes
    /// the remark hint.
    /// </summary>
    public static readonly DependencyProperty IsProjectOwnerProperty = DependencyProperty.Register(@"IsProjectOwner", typeof(bool), typeof(ProjectInfoControl),
            new PropertyMetadata(false, OnIsProjectOwnerChanged));

    #endregion

    #region Simple Properties

    /// <summary>
    /// Null when DataContext is not a ProjectVM.
    /// </summary>
    private ProjectVM ViewModel => DataContext as ProjectVM;

    public bool IsExpanded {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public bool AllowEdit {
        get => (bool)GetValue(AllowEditProperty);
        set => SetValue(AllowEditProperty, value);
    }

    public bool EditNameMode {
        get => (bool)GetValue(EditNameModeProperty);
        set => SetValue(EditNameModeProperty, value);
    }

    public bool EditRemarkMode {
        get => (bool)GetValue(EditRemarkModeProperty);
        set => SetValue(EditRemarkModeProperty, value);
    }

    public ProjectItemVM ProjectItemVM {
        get => (ProjectItemVM)GetValue(ProjectItemVMProperty);
        set => SetValue(ProjectItemVMProperty, value);
    }

    public string EditName {
        get => (string)GetValue(EditNameProperty);
        set => SetValue(EditNameProperty, value);
    }

    public string EditRemark {
        get => (string)GetValue(EditRemarkProperty);
        set => SetValue(EditRemarkProperty, value);
    }

    public bool IsProjectOwner {
        get => (bool)GetValue(IsProjectOwnerProperty);
        set => SetValue(IsProjectOwnerProperty, value);
    }

    #endregion
    
    // Expose events to parents
    public event EventHandler<ProjectItem> NameChanged;

    public event EventHandler<ProjectItem> RemarkChanged;

    #region Methods

    /// <summary>
    /// ProjectItemVM 속성이 변경될 때 호출됩니다.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void OnProjectItemVMChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not ProjectInfoControl control)
            return;

        // The user edits and saves his own projects only.
        control.AllowEdit = control.IsProjectOwner = (e.NewValue as ProjectItemVM)?.CanEdit == true;
        // Runs after the edit flags are set from the new item, including when the item becomes
        // null.
        control.LoadSharedMemberNameList();
    }

    /// <summary>
    /// 공유된 멤버 이름 목록을 로드합니다.
    /// </summary>
    private void LoadSharedMemberNameList()
    {
        // Skipped before the control is loaded or when no item is set; the preload task is
        // discarded, not awaited, so this returns at once.
        if (IsLoaded && ProjectItemVM != null) {
            _ = ProjectItemVM.ProjectShareVMPreLoad();
        }
    }

    /// <summary>
    /// 프로젝트 소유자 상태가 변경될 때 호출됩니다.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void OnIsProjectOwnerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not ProjectInfoControl control)
            return;

        control.InitializeNullText();
    }

    private void InitializeNullText()
    {
        // The prompt shows only for the owner after load; every other case clears it to an empty
        // string.
        if (IsLoaded && IsProjectOwner) {
            gteRemark.NullText = "Common.Ask.InputForUseRemark".T();
            return;
        }

        gteRemark.NullText = string.Empty;
    }

    private async void UdteStartTime_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        // The view model is captured before the await so the save targets the item that was
        // edited, even if another project is assigned meanwhile.
        var projectItemVM = ProjectItemVM;
        var currentProjectItem = projectItemVM?.ProjectItem;

        // Programmatic changes, such as rebinding to another project, happen without keyboard
        // focus and are ignored here.
        if (!udteStartTime.IsKeyboardFocusWithin || currentProjectItem == null)
            return;

        if (e.OldValue != e.NewValue) {
            // A cleared editor casts to a null DateTime?, which clears the stored start time.
            currentProjectItem.RealStartDateTime = (DateTime?)e.NewValue;
            await projectItemVM.OwnerUpdateAsync(currentProjectItem);
        }

        // Progress is refreshed only if the same project is still shown after the save.
        if (ProjectItemVM == projectItemVM)
            UpdateProgress();
    }

    private async void UdteGoalTime_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        // Same flow as the start-time handler, writing PlanEndDateTime.
        var projectItemVM = ProjectItemVM;
        var currentProjectItem = projectItemVM?.ProjectItem;

        if (!udteGoalTime.IsKeyboardFocusWithin || currentProjectItem == null)
            return;

        if (e.OldValue != e.NewValue) {
            currentProjectItem.PlanEndDateTime = (DateTime?)e.NewValue;
            await projectItemVM.OwnerUpdateAsync(currentProjectItem);
        }

        if (ProjectItemVM == projectItemVM)
            UpdateProgress();
    }

    private async void UdteCompleteTime_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        // Same flow again, writing RealEndDateTime.
        var projectItemVM = ProjectItemVM;
        var currentProjectItem = projectItemVM?.ProjectItem;

        if (!udteCompleteTime.IsKeyboardFocusWithin || currentProjectItem == null)
            return;

        if (e.OldValue != e.NewValue) {
            currentProjectItem.RealEndDateTime = (DateTime?)e.NewValue;
            await projectItemVM.OwnerUpdateAsync(currentProjectItem);
        }

        if (ProjectItemVM == projectItemVM)
            UpdateProgress();
    }

    /// <summary>
    /// 프로젝트 진행률을 업데이트합니다.
    /// </summary>
    private void UpdateProgress()
    {
        ppcProgress.Refresh();
    }

    /// <summary>
    /// Leaves both edit modes without saving or reverting; a pending change is then not saved by
    /// the LostFocus handlers, whose change checks require edit mode (remark) or compare text only
    /// (name).
    /// </summary>
    public void CancelEditMode()
    {
        EditNameMode = false;
        EditRemarkMode = false;
    }

    private void GteRemark_GotFocus(object sender, RoutedEventArgs e)
    {
        var project = ProjectItemVM?.ProjectItem;

        // Non-owners never enter remark edit mode, so their LostFocus finds no change.
        if (IsLoaded && IsProjectOwner && project != null) {
            EditRemark = project.Remark;
            EditRemarkMode = true;
        }
    }

    /// <summary>The owner's remark is saved when the editor loses focus, if it changed.</summary>
    private async void GteRemark_LostFocus(object sender, RoutedEventArgs e)
    {
        var projectItemVM = ProjectItemVM;
        var project = projectItemVM?.ProjectItem;
        // Computed before EditRemarkMode is cleared, because it reads that flag. Example: the
        // owner focuses a remark "a" and types "b", so isChanged is true and "b" is saved.
        var isChanged = EditRemarkMode && project != null && AllowEdit && project.Remark != gteRemark.Text;
        EditRemarkMode = false;
        if (!isChanged)
            return;

        // The item is changed before the update call, and RemarkChanged is raised only after that
        // call completes.
        project.Remark = gteRemark.Text;
        await projectItemVM.OwnerUpdateAsync(project);
        RemarkChanged?.Invoke(this, project);
    }

    private void Expand_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        IsExpanded = !IsExpanded;
    }

    private void GteEditProjectName_GotFocus(object sender, RoutedEventArgs e)
    {
        if (isHandlingNameFocus)
            return;

        isHandlingNameFocus = true;
        try {
            var project = ProjectItemVM?.ProjectItem;

            if (project != null) {
                EditName = project.Name;

                // EditName is copied even before load, but edit mode starts only once the control
                // is loaded.
                if (IsLoaded)
                    EditNameMode = true;
            }
        }
        finally {
            isHandlingNameFocus = false;
        }
    }


    private async void GteEditProjectName_LostFocus(object sender, RoutedEventArgs e)
    {
        if (isHandlingNameFocus)
            return;

        isHandlingNameFocus = true;
        try {
            var projectItemVM = ProjectItemVM;
            var project = projectItemVM?.ProjectItem;
            var newProjectName = gteEditProjectName.Text;

            // Blank or whitespace names are rejected. Example: typing "   " keeps the old name,
            // yet edit mode still ends.
            var isChanged = project != null && project.Name != newProjectName && AllowEdit &&
                            !string.IsNullOrWhiteSpace(newProjectName);

            if (isChanged)
                project.Name = newProjectName;

            EditNameMode = false;

            if (!isChanged)
                return;

            // The flag stays set across this await, because finally runs only after the save.
            await projectItemVM.OwnerUpdateAsync(project);

            NameChanged?.Invoke(this, project);
        }
        finally {
            isHandlingNameFocus = false;
        }
    }

    private void GteEditProjectName_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Moving focus to the dummy element makes the name editor lose focus, which commits
        // through the LostFocus handler.
        if (e.Key == Key.Enter || e.Key == Key.Return) {
            gteDummy.Focus();
        }
    }

    private void SbShareManager_Click(object sender, RoutedEventArgs e)
    {
        // Without an available network the click does nothing; the share dialog is modal and
        // positioned from the hosting window.
        if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            new ProjectShareWindow(ProjectItemVM, Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner)).ShowDialog();
    }

    private async void AcceptButton_Click(object sender, RoutedEventArgs e)
    {
        // Accepting a share is followed by a project sync post, then a progress refresh, all in
        // this order.
        await ProjectItemVM.ProjectVM.ProjectShareVM.AcceptShare(ProjectItemVM);

        await ProjectTask.PostSyncAdd(ProjectItemVM, ProjectTask.ProjectSyncType.Project);

        UpdateProgress();
    }

    private async void RejectButton_Click(object sender, RoutedEventArgs e)
    {
        // The share view model hangs off the project view model, so it is initialized with this
        // item first, because AutoReject takes no item.
        var share = ProjectItemVM.ProjectVM.ProjectShareVM;
        share.Initialize(ProjectItemVM);

        await share.AutoReject();
    }

    /// <summary>
    /// Backs up the shown project.
    /// </summary>
    private void BackupButton_Click(object sender, RoutedEventArgs e)
    {
        // 백업
        var apw = new ProjectBackupProgressWindow(ProjectItemVM);
        // Setting Owner ties the modal backup dialog to the hosting window.
        apw.Owner = Window.GetWindow(this);
        apw.ShowDialog();
    }

    private async void AcceptChangingProjectOwnerButton_Click(object sender, RoutedEventArgs e)
    {
        // Same initialize-then-act order as rejecting a share.
        var share = ProjectItemVM.ProjectVM.ProjectShareVM;
        share.Initialize(ProjectItemVM);

        await share.AutoAcceptChangingProjectOwner();
    }

    private async void RejectChangingProjectOwnerButton_Click(object sender, RoutedEventArgs e)
    {
        // Same order for rejecting an owner change.
        var share = ProjectItemVM.ProjectVM.ProjectShareVM;
        share.Initialize(ProjectItemVM);

        await share.AutoRejectChangingProjectOwner();
    }

    #endregion
}
