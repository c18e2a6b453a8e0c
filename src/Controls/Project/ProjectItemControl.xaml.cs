using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvaNo.Constants;
using LanvaNo.Windows.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.Types.Option;
using LanvaNo.Types.Project;
using DevExpress.Xpf.Core;
using LanvaNo.Controls.Circulation;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Mail;
using Jaldevo.App.Windows;

namespace LanvaNo.Controls.Project
{
    public partial class ProjectItemControl : UserControl
    {
        bool isSearchingCommentWithMail = false;
        SimpleButton lastSelectedTab = null;

        private EventHandler<ProjectItem> projectItemChangedHandler;
        private EventHandler<ProjectItem> projectItemSelectedHandler;
        private LayoutOption? currentMessageLayoutOption;

        private async Task SearchComments()
        {
            await this.ProjectItemVM.SearchComments();
        }

        private async void GteSearchComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter alone runs the search, while Shift+Enter falls through so the box can still
            // take a line break. Marking the event handled before the await keeps Enter from
            // reaching the text box.
            if ((e.Key == System.Windows.Input.Key.Enter) && (Keyboard.Modifiers != ModifierKeys.Shift))
            {
                e.Handled = true;
                await this.ProjectItemVM.SearchComments();
            }
        }

        private void SbNewComment_Click(object sender, RoutedEventArgs e)
        {
            // Yeni yorum penceresi gösterilir.
            ProjectCommentEditWindow.LoadNewComment(Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner), this.ProjectItemVM).ShowDialog();
        }

        private async void SbSimpleComment_Click(object sender, RoutedEventArgs e)
        {
            await this.CreateSimpleComment();
        }

        private async void GteSimpleComment_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Focusing the quick comment box opens an edit session on the project. If that is
                // refused, the draft text is cleared so nothing typed can be posted without a
                // session.
                var projectItemVM = this.ProjectItemVM;
                await projectItemVM.StartProjectCommentEdit();

                // The mention list offers the project's members (.cs's job); a list read for a
                // project no longer shown is dropped.
                var members = await ProjectAPIHelper.GetMentionMembersAsync(projectItemVM);
                if (projectItemVM == this.ProjectItemVM)
                {
                    this.cmpSimpleComment.Members.Clear();
                    this.cmpSimpleComment.Members.AddRange(members);
                }
            }
            catch (InputInvalidException ex)
            {
                this.ProjectItemVM.ProjectWorkCommentVM.SimpleContent = null;
                ex.MsgBox();
            }
        }

        private async void GteSimpleComment_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The open mention list takes the key first, so Enter picks a member instead of posting.
            if (this.cmpSimpleComment.HandleKeyDown(e.Key))
            {
                e.Handled = true;
                return;
            }

            // Enter alone posts the quick comment and Shift+Enter is left to the text box for a
            // new line. The event is marked handled before the post, while it is still routed.
            if ((e.Key == System.Windows.Input.Key.Enter) && (Keyboard.Modifiers != ModifierKeys.Shift))
            {
                e.Handled = true;
                await this.CreateSimpleComment();
            }
        }

        private async Task CreateSimpleComment()
        {
            try
            {
                if (await this.ProjectItemVM.CreateSimpleComment())
                {
                    // The task prompt appears only when the post reported success and the user
                    // option asks for it, so a failed post never opens it.
#if PROJECTMAILTIMETASK
                    if (ApplicationOptionManager.Instance.CurrentOption.IsAutomaticTaskComment)
                    {
                        await this.ShowProjectMailTimeAddTask();
                    }
#endif
                }
            }
            catch (InputInvalidException ex)
            {
                ex.MsgBox();
            }
        }

        private void PclcCommentList_RowDoubleClick(object sender, ProjectCommentVM commentVM)
        {
            this.ShowCommentEditWindow(commentVM);
        }

        private void ShowCommentEditWindow(ProjectCommentVM commentVM)
        {
            // Düzenle penceresi gösterilir.
            ProjectCommentEditWindow commentEditWindow = ProjectCommentEditWindow.Load(Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner), commentVM);

            // Search results are only refreshed when the dialog returns true. A cancelled or
            // closed dialog leaves them as they were.
            if (commentEditWindow.ShowDialog() == true)
            {
                // Değişim hedefe gönderilir. 
                this.ReplaceSearchedCommentVM(commentEditWindow.Comment);
            }
        }

        private void ReplaceSearchedCommentVM(ProjectComment comment)
        {
            // Proje arama renderlerinde guncel yorumu bul.
            if (this.ProjectItemVM.SearchedCommentVMs.Any() == true)
            {
                ObservableCollection<ProjectCommentVM> searchedCommentVMs = this.ProjectItemVM.SearchedCommentVMs;
                // Comments are matched by Guid, not by reference, because the edited comment
                // arrives as a new model object.
                ProjectCommentVM mergeCommentVM = searchedCommentVMs.FirstOrDefault(x => x.Comment.Guid == comment.Guid);

                // Bulunan yorum yenisiyle degistirilir.
                if (mergeCommentVM != null)
                {
                    // The slot is overwritten with a new view model instead of updating the old
                    // one. The ObservableCollection then raises a Replace, so the search results
                    // redraw in place and keep their order.
                    searchedCommentVMs[searchedCommentVMs.IndexOf(mergeCommentVM)] = new ProjectCommentVM(this.ProjectItemVM.ProjectVM, this.ProjectItemVM, comment);
                }
            }
        }

        private async void Comment_DeleteButtonClick(object sender, ProjectCommentVM commentVM)
        {
            try
            {
                await this.ProjectItemVM.DeleteComment(commentVM);
            }
            catch (InputInvalidException ex)
            {
                ex.MsgBox();
            }
        }

        private void PcpcCommentPreview_CommentSaved(object sender, ProjectComment comment)
        {
            this.ReplaceSearchedCommentVM(comment);
        }

        private async void PclcCommentList_CommentListScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Offsets are passed raw so the inner control can decide when the list is scrolled
                // close enough to the top to page in older comments.
                await this.ProjectItemVM.LoadOldComments(e.VerticalOffset, e.ViewportHeight, e.ExtentHeight);
            }
            catch (InputInvalidException ex)
            {
                ex.MsgBox();
            }
        }

        /// <summary>
        /// A project picked: its comments are read for the list at once (the list's scrolling reads
        /// them only when it scrolls, which an empty list before it need not do).
        /// </summary>
        private static async void ProjectItemVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ProjectItemVM projectItemVM)
                await projectItemVM.LoadOldComments(0, 0, 0);
        }

        private void GsComment_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Ayraç taşıma işlemi bitirilir.
            this.SaveCommentGridLength();
        }

        private void LoadCommentGridLength()
        {
            if (this.ProjectItemListColumnDefinition != null)
            {
                // Yorum grid uzunlugu okunur.
                // When no width is kept, the column keeps the width it has.
                this.ProjectItemListColumnDefinition.LoadLength(this.RegistryPath + CommentGridLength);
            }
        }

        private void SaveCommentGridLength()
        {
            if (this.ProjectItemListColumnDefinition != null)
            {
                // Yorum grid uzunlugu kayit edilir.
                this.ProjectItemListColumnDefinition.SaveLength(this.RegistryPath + CommentGridLength);
            }
        }

        public async Task SearchProjectCommentWithMail(string mailGuid, string mailSubject)
        {
            // Mail ile arama yapildigi belirtilir. 
            this.isSearchingCommentWithMail = true;

            await this.ProjectItemVM.SearchProjectCommentWithMail(mailGuid, mailSubject);
        }

        private async void MsseMailSearch_Search(object sender, EventArgs e)
        {
            try
            {
                // Mail ile arama yapildigi belirtilir. 
                this.isSearchingCommentWithMail = true;

                // A mail search started while the quick editor is shown switches the view to the
                // search editor first, so the results become visible.
                if ((this.sbMail.Tag as ProjectItemCommentViewVM?) == ProjectItemCommentViewVM.SimpleEditor)
                {
                    this.ReviewProjectMailCommentView(ProjectItemCommentViewVM.SearchEditor);
                }

                await this.ProjectItemVM.SearchComments();
            }
            catch (InputInvalidException ex)
            {
                ex.MsgBox();
            }
        }

        private async void SbSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mail ile arama islemi kapatilir.
                this.isSearchingCommentWithMail = false;

                await this.ProjectItemVM.SearchComments();
            }
            catch (InputInvalidException ex)
            {
                ex.MsgBox();

                // If the search fails, the view returns to the quick comment editor. The null
                // check covers the case where the button was never created.
                if (this.sbSimpleComment != null)
                {
                    this.sbSimpleComment.IsChecked = true;
                }
            }
        }
    }
}
