/*
 * Handles bar-item clicks for the project item control: it removes labels from the selected
 * messages, sets, clears or removes a mark, and refreshes comment lists. Label and mark handlers
 * pass the hosting window to the mail window extensions. Mark handlers act only on the first
 * selected message and do nothing when none is selected. Comment refreshes clear SearchVM first,
 * then reload the list chosen by the sender.
 */
using DevExpress.Xpf.Bars;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using LanvaNo.CustomControl.Projects;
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
		#region Label
		private async void RemoveFromAllLabels_ItemClick(object sender, ItemClickEventArgs e)
		{
			await MailWindowExtensions.RemoveFromAllLabels<ProjectMessageVM>(Window.GetWindow(this), pmlcList.SelectedMessages);
		}

		private async void RemoveFromLabel_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The target label travels in the clicked item's Tag, so a click from another item
			// kind, or a Tag that is not a MailLabel, is ignored.
			var item = e.Source as BarButtonItem;
			if (item == null) return;

			var label = item.Tag as MailLabel;
			if (label == null) return;

			await MailWindowExtensions.RemoveFromLabel<ProjectMessageVM>(Window.GetWindow(this), label, pmlcList.SelectedMessages);
		}
		#endregion

		#region Mark
		private async void SetMark_ItemClick(object sender, ItemClickEventArgs e)
		{
			var message = pmlcList.SelectedMessages.FirstOrDefault();
			if (message == null) return;

			// Passing true sets the mark, while ClearMark_ItemClick makes the same call with
			// false.
			await Window.GetWindow(this).SetMark(message, true);
		}

		private async void ClearMark_ItemClick(object sender, ItemClickEventArgs e)
		{
			var message = pmlcList.SelectedMessages.FirstOrDefault();
			if (message == null) return;

			await Window.GetWindow(this).SetMark(message, false);
		}

		private async void RemoveMark_ItemClick(object sender, ItemClickEventArgs e)
		{
			var message = pmlcList.SelectedMessages.FirstOrDefault();
			if (message == null) return;

			await Window.GetWindow(this).RemoveMark(message);
		}
		#endregion

		#region Comment Search
		private async Task RefreshProjectCommentAsync(object sender)
		{
			SearchVM?.Clear();

			// The sender is compared by reference: sbComment reloads LatestListControl unless
			// isSearchingCommentWithMail is set, and sbMail reloads the selected card view model.
			if (sbComment == sender)
			{
				if (isSearchingCommentWithMail || LatestListControl == null) return;
				await LatestListControl.RefreshAttachmentListAsync();
			}
			else if (sbMail == sender)
			{
				var vm = pmlcList?.SelectedCardVM;
				if (vm == null) return;
				await vm.RefreshAttachmentListAsync();
			}
		}

		private async void RefreshCommentsIfEmpty()
		{
			SearchVM?.Clear();

			// Loads only when the count promises comments that aren't loaded yet; for example, a
			// CommentCount of 3 with an empty Comments list triggers a refresh, while a count of 0
			// returns.
			if (LatestListControl.CommentCount <= 0 || LatestListControl.Comments.Any()) return;

			await LatestListControl.RefreshAttachmentListAsync();
		}

		private async void ProjectComment_OnClick(object sender, RoutedEventArgs e)
		{
			ClearMainmenuSearch();

			await RefreshProjectCommentAsync(sender);
		}
		#endregion
	}
}
