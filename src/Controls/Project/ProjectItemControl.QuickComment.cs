/*
 * Comment actions for a project item. Loading and unloading delegate to the message list view
 * model, while adds and deletes go through the item view model and call Refresh afterwards. While
 * an add is pending, the simple comment box's read-only flag blocks a second submission. Pressing
 * Enter in the search box runs a comment search.
 */
namespace LanvaNo.Controls.Project
{
    using LanvaNo.Common;
    using LanvaNo.ViewModel.Project;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ProjectItemControl.xaml
    /// </summary>
    public partial class ProjectItemControl : UserControl
    {
        private async Task LoadItemsAsync()
        {
            await messageListVM().LoadItemsAsync();
        }

        private async Task UnloadItemsAsync()
        {
            await messageListVM().UnloadItemsAsync();
        }

        private async void DeleteComment(ProjectCommentVM commentVM)
        {
            // Declining the confirmation returns before anything is deleted.
            if (!Helper.ShowConfirm(this, StringResourceLoader.GetString(6800)))
                return;

            await itemVM().DeleteCommentAsync(commentVM.CommentKey);
            itemVM().Refresh();

            // The dialog's list is updated only while it is shown.
            if (CommentDialog.IsVisible)
            {
                CommentDialog.ViewModel.Comments.Remove(commentVM);
            }
        }

        private async Task CreateSimpleCommentAsync()
        {
            string comment = gteSimpleComment.Text?.Trim();
            // Whitespace-only text and a repeat call during a pending add both return here.
            if (string.IsNullOrEmpty(comment) || gteSimpleComment.IsReadOnly)
                return;

            // Throws rather than returning silently when editing is not allowed.
            if (!itemVM().CanEdit)
                throw new Exception(StringResourceLoader.GetString(7125));

            gteSimpleComment.IsReadOnly = true;
            try
            {
                ProjectCommentVM commentVM = await itemVM().AddCommentAsync(comment, MentionMembers);
                itemVM().Refresh();
                gteSimpleComment.EditValue = null;
                cmpSimpleComment.ClosePopup();
                pclcCommentList.ScrollIntoView(commentVM);
            }
            finally
            {
                // Runs even if the add fails, so the box is never left locked.
                gteSimpleComment.IsReadOnly = false;
            }
        }

        private async void gteSearchComment_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                await SearchCommentsAsync();
            }
        }
    }
}
