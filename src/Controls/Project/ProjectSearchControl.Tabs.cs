/*
 * Handles tab switching, splitter persistence and searching for a project search view with
 * project, mail and comment tabs. Clicking a tab button checks exactly that button, and its
 * Checked handler resets the view before switching the search mode. Splitter drags and grid size
 * changes re-run the resize for whichever tab is checked. Panel sizes are stored in application
 * settings. Searching clears project state on the home view model, then awaits the comment, mail
 * and project item searches in turn.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Controls;
using Jaldevo.App.ViewModels;
using LanvaNo.Controls.Mail;
using LanvaNo.Converters.Project;
using LanvaNo.Core.Project;
using LanvaNo.Dialogs.Project;
using LanvaNo.Types.Option;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Project
{
    public partial class ProjectSearchControl : UserControl
    {
        #region Action
        void PilcList_MoveToProjectButtonClick(object sender, ProjectItem projectItem) => ShowProject(projectItem, -1);
        void GsProject_DragCompleted(object sender, DragCompletedEventArgs e) => ResizeProjectSearchItemList();
        /// <summary>
        /// The project, comment and horizontal mail sizes all use
        /// ProjectSearchListColumnDefinition, so each load overwrites the width left by the
        /// previous tab. A save made after another tab's load stores that tab's width.
        /// </summary>
        void LoadProjectGridLength() => ProjectSearchListColumnDefinition.Width = new GridLength(Properties.Settings.Default.ProjectItemListColumnWidth);
        void SaveProjectGridLength() => Properties.Settings.Default.ProjectItemListColumnWidth = ProjectSearchListColumnDefinition.Width.Value;
        void GsMail_DragCompleted(object sender, DragCompletedEventArgs e) => ResizeProjectSearchMailList();
        void LoadMailGridLength()
        {
            // A null layout option falls back to Horizontal. One setting holds the mail size,
            // applied as a column width in Horizontal layout and as a row height in Vertical
            // layout.
            switch (currentLayoutOption ?? LayoutOption.Horizontal)
            {
                case LayoutOption.Horizontal:
                    ProjectSearchListColumnDefinition.Width = new GridLength(Properties.Settings.Default.ProjectMailListColumnWidth);
                    break;
                case LayoutOption.Vertical:
                    ProjectSearchListRowDefinition.Height = new GridLength(Properties.Settings.Default.ProjectMailListColumnWidth);
                    break;
            }
        }
        void SaveMailGridLength()
        {
            // Mirrors LoadMailGridLength with the same fallback. A width saved in one layout is
            // read back as a height in the other.
            switch (currentLayoutOption ?? LayoutOption.Horizontal)
            {
                case LayoutOption.Horizontal:
                    Properties.Settings.Default.ProjectMailListColumnWidth = ProjectSearchListColumnDefinition.Width.Value;
                    break;
                case LayoutOption.Vertical:
                    Properties.Settings.Default.ProjectMailListColumnWidth = ProjectSearchListRowDefinition.Height.Value;
                    break;
            }
        }
        void GsComment_DragCompleted(object sender, DragCompletedEventArgs e) => ResizeProjectSearchCommentList();
        void LoadCommentGridLength() => ProjectSearchListColumnDefinition.Width = new GridLength(Properties.Settings.Default.ProjectCommentListColumnWidth);
        void SaveCommentGridLength() => Properties.Settings.Default.ProjectCommentListColumnWidth = ProjectSearchListColumnDefinition.Width.Value;

        /// <summary>
        /// Re-selects the last tab, or the project tab if none was recorded, by simulating its
        /// click. It then drops list focus and resets the item panel.
        /// </summary>
        public void ResetTab()
        {
            SimpleButton_Click(lastSelectedTab ?? sbProject, new RoutedEventArgs());
            pilcList.LosingFocus();
            picItem.ResetItem();
        }
        public void CancelEditMode() => picItem.CancelEditMode();

        /// <summary>
        /// Sends the selected item through the handler that reacts to item panel data changes, with
        /// a null sender. The project tab is recorded only after that await completes.
        /// </summary>
        async void PilcList_ProjectItemSelected(object sender, ProjectItem projectItem)
        {
            await PicItem_ProjectDataChanged(null, projectItem);
            lastSelectedTab = sbProject;
        }

        void PicItem_ProjectNameChanged(object sender, ProjectItem projectItem)
        {
            // Name and remark changes both mark the item list invalidated. They are ignored when
            // the search view model is not a ProjectSearchVM.
            if (this.Get_SearchVM() is not ProjectSearchVM sVM) return;

            sVM.Set_ProjectItemListInvalidatedstatus_InProjectSearch(projectItem);
        }
        void PicItem_ProjectRemarkChanged(object sender, ProjectItem projectItem)
        {
            if (this.Get_SearchVM() is not ProjectSearchVM sVM) return;

            sVM.Set_ProjectItemListInvalidatedstatus_InProjectSearch(projectItem);
        }

        void PmlcList_LayoutOptionSelected(object sender, LayoutOption option) => ChangeMailSearchLayoutOption(Get_HomeVM() as HomeVM, option);
        public async Task SearchProjectCommentWithMail(string mailGuid, string mailSubject) => await SearchProjectCommentWithMail_Async(null, new SearchProjectCommentWithMailEventArgs(mailGuid, mailSubject));
        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are compared by reference. A sender that is not a SimpleButton unchecks all
            // three tabs and sets lastSelectedTab to null.
            lastSelectedTab = sender as SimpleButton;
            sbProject.IsChecked = sender == sbProject;
            sbMail.IsChecked = sender == sbMail;
            sbComment.IsChecked = sender == sbComment;
        }

        private void SbProject_Checked(object sender, RoutedEventArgs e)
        {
            ResetView(sender);
            ProjectSearchMode_ProjectChecked();
        }
        private void SbMail_Checked(object sender, RoutedEventArgs e)
        {
            ResetView(sender);
            ProjectSearchMode_MailChecked();
        }
        private void SbComment_Checked(object sender, RoutedEventArgs e)
        {
            ResetView(sender);
            ProjectSearchMode_CommentChecked();
        }

        void ResetView(object sender)
        {
            if (this.Get_SearchVM() is ProjectSearchVM sVM) sVM.ResetWebViewer();

            // The project list keeps its focus only when the project tab itself is being checked.
            if (sender != sbProject) pilcList.LosingFocus();
        }

        void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // The checks are independent, but SimpleButton_Click leaves at most one tab checked,
            // so at most one resize runs.
            if (sbProject.IsChecked == true)
            {
                ResizeProjectSearchItemList();
            }
            if (sbMail.IsChecked == true)
            {
                ResizeProjectSearchMailList();
            }
            if (sbComment.IsChecked == true)
            {
                ResizeProjectSearchCommentList();
            }
        }
        #endregion

        #region Action -> 검색

        //1.프로젝트 메일 검색 버튼 클릭
        async void SbSearch_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before the sender check, so even a rejected sender leaves preview editing
            // off.
            EditingMode_pcpcCommentPreview = false;
            if (sender is not SimpleButton) return;

            // Both calls pass null and their results are discarded.
            _ = this.Set_HomeVM_ProjectID_InPContentsVMsInMainVM(null);
            _ = this.Set_HomeVM_ProjectListWindowSC_TreeVisible_InPContentsVMsInMainVM(null);

            // Awaited one after another: comments, then mail, then project items.
            await SearchProjectComment_Action(true);
            await SearchMail_Action(true);
            await picItem.SearchProjectItem_Action();
        }

        #endregion
    }
}
