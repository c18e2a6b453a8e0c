/*
 * Event handlers and helpers of the project item control that turn UI actions into comment
 * searches, comment display, message reloads and read-state updates, passing the work to the view
 * models.
 */
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// Interaction logic for ProjectItemControl.xaml
    /// </summary>
    public partial class ProjectItemControl : UserControl
    {
        private async void Sender_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes before the search is awaited, so it is already gone while the
            // search runs.
            CloseSenderPopup();
            await SearchSender(sender);
        }

        private async void Load_Updated(object sender, EventArgs e)
        {
            await VisibleComment();
        }

        private async void Reload_Updated(object sender, EventArgs e)
        {
            await ReloadMessages();
        }

        private async Task RefreshAsync()
        {
            await Task.Factory.StartNew(new Func<Task>(RunRefreshOperationAsync));
        }

        private async Task SearchCommentWithMail(string mailSubject, string mailGuid)
        {
            // The flag stays set for the whole search and is cleared in finally, so it is reset
            // even if a step throws.
            isSearchingCommentWithMail = true;
            try
            {
                // Unchecking the mail toggle first and checking the comment toggle after the
                // search switches the view to comments.
                sbMail.IsChecked = false;
                ViewModel.CommentVM.SearchCommentWithMail(mailSubject, mailGuid);
                sbComment.IsChecked = true;
                await VisibleComment();
                // Only fills an empty selection, and an empty list leaves it null.
                if (pclcCommentList.SelectedItem == null)
                {
                    var first = ((IEnumerable<ProjectCommentVM>)pclcCommentList.ItemsSource).FirstOrDefault();
                    if (first != null)
                    {
                        pclcCommentList.SelectedItem = first;
                    }
                }
            }
            finally
            {
                isSearchingCommentWithMail = false;
            }
        }

        private async Task SetMessagesRead(List<ProjectMessageVM> items, bool hasRead)
        {
            // An empty list skips the view-model call, and a null list throws here.
            if (items.Any())
            {
                await ProjectVM.SetMessagesRead(items, hasRead);
            }
        }
    }
}
