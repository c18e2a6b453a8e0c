/*
 * A WPF user control that lists project comment view models in a DevExpress grid and exposes the
 * list, the selected item, a highlight keyword and the visibility of the project-name column as
 * dependency properties for binding. It does not change the list itself: double-click, delete
 * requests and scrolling are passed to the host through events. The delete button and the Delete
 * key both go through one check that blocks comments which cannot be edited. Pressing the mouse on
 * a sent comment's row marks it read and confirms its alarm.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace LanvaNo.Controls.Project;

public partial class ProjectCommentListControl : UserControl
{
	public static readonly DependencyProperty CommentVMListProperty = DependencyProperty.Register("CommentVMList", typeof(ObservableCollection<ProjectCommentVM>), typeof(ProjectCommentListControl));

	public static readonly DependencyProperty SelectedCommentVMProperty = DependencyProperty.Register("SelectedCommentVM", typeof(ProjectCommentVM), typeof(ProjectCommentListControl));

	public static readonly DependencyProperty HighlightKeywordProperty = DependencyProperty.Register("HighlightKeyword", typeof(string), typeof(ProjectCommentListControl));

	/// <summary>
	/// The callback runs only when the value changes, so the column keeps its XAML visibility until
	/// ShowProjectName is first set to a different value.
	/// </summary>
	public static readonly DependencyProperty ShowProjectNameProperty = DependencyProperty.Register("ShowProjectName", typeof(bool), typeof(ProjectCommentListControl),
		new PropertyMetadata(false, (d, e) => ((ProjectCommentListControl)d).gcProjectName.Visible = (bool)e.NewValue));

	public ObservableCollection<ProjectCommentVM> CommentVMList
	{
		get
		{
			return (ObservableCollection<ProjectCommentVM>)GetValue(CommentVMListProperty);
		}
		set
		{
			SetValue(CommentVMListProperty, value);
		}
	}

	public ProjectCommentVM SelectedCommentVM
	{
		get
		{
			return (ProjectCommentVM)GetValue(SelectedCommentVMProperty);
		}
		set
		{
			SetValue(SelectedCommentVMProperty, value);
		}
	}

	public string HighlightKeyword
	{
		get
		{
			return (string)GetValue(HighlightKeywordProperty);
		}
		set
		{
			SetValue(HighlightKeywordProperty, value);
		}
	}

	public bool ShowProjectName
	{
		get
		{
			return (bool)GetValue(ShowProjectNameProperty);
		}
		set
		{
			SetValue(ShowProjectNameProperty, value);
		}
	}

	public event EventHandler<ProjectCommentVM> RowDoubleClick;

	public event EventHandler<ProjectCommentVM> DeleteButtonClick;

	public event ScrollChangedEventHandler CommentListScrollChanged;

	public ProjectCommentListControl()
	{
		InitializeComponent();
	}

	public void SelectComment(ProjectCommentVM vm)
	{
		SelectedCommentVM = vm;
		GcGridControl.ScrollIntoView(vm);
	}

	/// <summary>
	/// Returns false when no comment has this Id. CommentVMList must be set first, because
	/// FirstOrDefault throws on a null source.
	/// </summary>
	public bool SelectComment(int commentId)
	{
		ProjectCommentVM projectCommentVM = CommentVMList.FirstOrDefault((ProjectCommentVM x) => x.Id == commentId);
		if (projectCommentVM != null)
		{
			SelectComment(projectCommentVM);
			return true;
		}
		return false;
	}

	private void GcGridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
	{
		// Setting both Allow and Handled keeps every group row expanded.
		e.Allow = false;
		e.Handled = true;
	}

	private void GcGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
	{
		// If the new source shows no rows, the selection is cleared so that no comment from the
		// old list stays selected.
		if (GcGridControl.VisibleRowCount == 0)
		{
			SelectedCommentVM = null;
		}
	}

	private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
	{
		// The selection is read once into a local, so the null check and the event use the same
		// comment.
		ProjectCommentVM selectedCommentVM = SelectedCommentVM;
		if (selectedCommentVM != null)
		{
			this.RowDoubleClick?.Invoke(this, selectedCommentVM);
		}
	}

	private void DeleteBarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
	{
		ProjectCommentVM selectedCommentVM = SelectedCommentVM;
		if (selectedCommentVM != null)
		{
			DeleteComment(selectedCommentVM);
		}
	}

	private void TableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		this.CommentListScrollChanged?.Invoke(this, e);
	}

	private void GcGridControl_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		Key key = e.Key;
		if (key == Key.Delete)
		{
			ProjectCommentVM selectedCommentVM = SelectedCommentVM;
			if (selectedCommentVM != null)
			{
				DeleteComment(selectedCommentVM);
			}
		}
	}

	/// <summary>
	/// Nothing is removed here; the host handles DeleteButtonClick and does the deletion.
	/// </summary>
	private void DeleteComment(ProjectCommentVM commentVM)
	{
		if (!commentVM.CanEdit)
		{
			FlatMessageBoxControl.Warning(this, Resource.Message_Project_ProjectAlarmCommentCannotEdit);
		}
		else
		{
			this.DeleteButtonClick?.Invoke(this, commentVM);
		}
	}

	private async void GcGridControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// A negative handle is not a data row, for example a group row or empty space, so the
		// click is ignored.
		int rowHandle = TvTableView.GetRowHandleByMouseEventArgs(e);
		if (rowHandle < 0)
		{
			return;
		}
		ProjectCommentVM commentVM = GcGridControl.GetRow(rowHandle) as ProjectCommentVM;
		if (commentVM == null)
		{
			return;
		}
		// The two checks are independent. A sent, unread comment that uses an alarm is first
		// marked read and then has its alarm confirmed, one after the other. Handled is never set,
		// so the grid still selects the row as usual.
		if (commentVM.IsSent && !commentVM.Comment.IsRead)
		{
			await commentVM.MarkAsReadAsync();
		}
		if (commentVM.IsSent && commentVM.Comment.UseAlarm)
		{
			await commentVM.ConfirmAlarmAsync();
		}
	}
}
