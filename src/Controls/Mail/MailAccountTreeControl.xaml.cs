/*
 * Code-behind for the mail account tree that turns tree-list and context-menu events into calls on
 * the MailVM held in DataContext. Row selection passes through SelectRow, which records the row in
 * selectedRow and raises FocusedRowChanging, keeping the resulting task in rowSelectionTask so
 * that selecting the same row again returns the same pending work. Account rows can be removed or
 * moved up and down from the context menu, whose target is held in ContextMenuTargetNode. In-place
 * editing is allowed in ShowingEditor and confirmed in HiddenEditor. While a drag is over the
 * tree, the hovered node and the Ctrl-key state go to the view model and to the mail grid's drag
 * manager.
 */
namespace LanvaNo.Controls.Mail
{
	using DevExpress.Data;
	using DevExpress.Mvvm;
	using DevExpress.Mvvm.UI;
	using DevExpress.Xpf.Bars;
	using DevExpress.Xpf.Controls;
	using DevExpress.Xpf.Grid;
	using DevExpress.Xpf.Grid.DragDrop;
	using DevExpress.Xpf.Grid.TreeList;
	using Microsoft.Web.WebView2.Core;
	using LanvaNo.Converters.Mail;
	using LanvaNo.Types.Mail;
	using LanvaNo.ViewModel;
	using LanvaNo.ViewModel.Mail;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	
	/// <summary>
	/// MailAccountTreeControl.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class MailAccountTreeControl : UserControl
	{
		#region Dictionary
		/// <summary>
		/// Maps each favourite folder type to its menu check item; it is filled in the constructor
		/// after InitializeComponent has created those items.
		/// </summary>
		private readonly Dictionary<MailFolderType, BarCheckItem> favoriteFolderItems;
		#endregion

		#region Variables
		/// <summary>
		/// Last row handed to selection, compared by reference in SelectRow; SelectAccountFolder
		/// and FocusAccountFolder set it first so that the focus change they cause does not raise
		/// FocusedRowChanging again.
		/// </summary>
		private object selectedRow = default!;
		/// <summary>
		/// Lets the next ShowingEditor call open an editor on a non-account row; that call resets
		/// it, so it covers one edit only.
		/// </summary>
		private bool renamingFolder;
		#endregion

		#region Events
		public event Action FocusedRowChanging = default!;
		public event Action FocusedRowClick = default!;
		#endregion

		#region Properties
		private MailVM ViewModel => (MailVM)DataContext;
		public TreeListNode ContextMenuTargetNode
		{
			get => (TreeListNode)GetValue(ContextMenuTargetNodeProperty);
			set => SetValue(ContextMenuTargetNodeProperty, value);
		}
		/// <summary>
		/// Defaults to null, so every menu handler checks for a missing or non-account target
		/// before acting.
		/// </summary>
		public static readonly DependencyProperty ContextMenuTargetNodeProperty = DependencyProperty.Register(nameof(ContextMenuTargetNode), typeof(TreeListNode), typeof(MailAccountTreeControl), new PropertyMetadata(null));
		#endregion

		#region Tasks

		#region Task rowSelectionTask
		/// <summary>
		/// Starts completed, so a SelectRow call for an unchanged row before any real selection
		/// returns a finished task.
		/// </summary>
		private Task rowSelectionTask = Task.CompletedTask;
		#endregion

		#endregion

		#region Constructor
		public MailAccountTreeControl()
		{
			InitializeComponent();

			favoriteFolderItems = new()
			{
				{ MailFolderType.Inbox, bciChangeVisibleAllInbox },
				{ MailFolderType.Starred, bciChangeVisibleAllStarred },
				{ MailFolderType.Sent, bciChangeVisibleAllSent },
				{ MailFolderType.Unread, bciChangeVisibleAllUnread },
				{ MailFolderType.HasCards, bciChangeVisibleAllHasCards }
			};

			// In the designer, the check items keep their XAML state.
			if (DesignerProperties.GetIsInDesignMode(this) == false)
			{
				foreach (var groupItem in favoriteFolderItems)
				{
					var item = groupItem.Value;
					item.IsChecked = GetIsFavoriteAllFolder(groupItem.Key);
				}
			}
		}
		#endregion

		#region Methodss
		#region EmbedImageSource
		private void AccountImages_ImageLoaded(object sender, EventArgs e)
		{
			// Refreshes the tree so rows pick up account images that finish loading after the
			// first render.
			treeListControl.RefreshData();
		}
		#endregion

		#region SelectAccount
		public async Task SelectAccountFolder(MailFolderVM folderVM)
		{
			selectedRow = folderVM;
			// Awaited so callers continue only once the node is selected in the tree.
			await this.treeListControl.SelectNode(folderVM);
		}
		#endregion

		#region FocusAccountFolder
		public void FocusAccountFolder(MailFolderVM folderVM)
		{
			selectedRow = folderVM;
			treeListControl.CurrentItem = folderVM;
		}
		#endregion
		#endregion

		#region Events
		#region BarRemoveAccount_ItemClick
		/// <summary>
		/// Default and non-default accounts get different confirmation texts; in both cases the
		/// account is removed only after OK.
		/// </summary>
		private async void BarRemoveAccount_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (ContextMenuTargetNode != null)
			{
				if (ContextMenuTargetNode.Content is MailAccountVM targetNode)
				{
					if (targetNode.IsDefault)
					{
						var message = await Message.Services.Locator.GetAlertMessageService().GetAlertMessage("EMM008");
						if (MessageBoxHelper.ResultInformation(MessageBoxButton.OKCancel, ResultBoxIconType.Information, message))
						{
							ViewModel.RemoveAccount(targetNode);
						}
					}
					else
					{
						var message = await Message.Services.Locator.GetAlertMessageService().GetAlertMessage("EMM011");
						if (MessageBoxHelper.ResultInformation(MessageBoxButton.OKCancel, ResultBoxIconType.Information, message))
						{
							ViewModel.RemoveAccount(targetNode);
						}
					}
				}
			}
		}
		#endregion

		#region BarMoveUpAccount_ItemClick
		private void BarMoveUpAccount_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The negated pattern also returns when there is no target node at all.
			if (ContextMenuTargetNode?.Content is not MailAccountVM targetNode)
			{
				return;
			}

			ViewModel.MoveUpAccount(targetNode);
		}
		#endregion

		#region BarMoveDownAccount_ItemClick
		private void BarMoveDownAccount_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (ContextMenuTargetNode?.Content is not MailAccountVM targetNode)
			{
				return;
			}

			ViewModel.MoveDownAccount(targetNode);
		}
		#endregion

		#region TreeListView_FocusedRowHandleChanged
		private async void TreeListView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
		{
			// Negative handles and int.MaxValue are not data rows, so no selection happens for
			// them.
			if (e.NewRowHandle is < 0 or int.MaxValue)
			{
				return;
			}
			await TreeListControlView_FocusedNodeChangedAsync(treeListView.GetRow(e.NewRowHandle));
		}

		/// <summary>
		/// Returns the task of the current selection, so callers can await subscribers of
		/// FocusedRowChanging.
		/// </summary>
		private Task SelectRow(object row)
		{
			if (row is MailAccountVM accountVM) //계정등록 임시아이템
			{
				// Example: with five accounts, focusing an active account row moves focus back to
				// the previous row and returns without touching selectedRow.
				if (accountVM.IsActive && ViewModel.MailAccounts is ICollection accounts && accounts.Count > 4)
				{
					treeListView.MovePrevRow();
					return Task.CompletedTask;
				}
			}
			if (selectedRow == row)
			{
				return rowSelectionTask;
			}

			selectedRow = row;
			// The task is kept so later calls for this same row await the same work instead of
			// raising the event again.
			rowSelectionTask = FocusedRowChanging.InvokeAsync();

			return rowSelectionTask;
		}
		#endregion

		#region TreeListView_ShowingEditor
		private void TreeListView_ShowingEditor(object sender, TreeListShowingEditorEventArgs e)
		{
			// Folder rows are edited in place only from the Rename menu item, favourites not at all;
			// an account row turns the in-place editor back on, because the flag is shared by the
			// whole view.
			if (e.Row is not MailAccountVM && !renamingFolder)
			{
				treeListView.ShowInplaceEditor = false;
				e.AllowEditing = false;
				return;
			}

			// Reset here, so a later folder row is refused again unless the flag is set anew.
			renamingFolder = false;
			treeListView.ShowInplaceEditor = true;
			e.AllowEditing = true;
		}
		#endregion

		#region TreeListView_HiddenEditor
		private async void TreeListView_HiddenEditor(object sender, TreeListEditorEventArgs e)
		{
			// Only the name column is persisted; other columns return without a prompt.
			if (e.Column.FieldName is not nameof(MailTreeBaseVM.Name))
			{
				// Other columns return without a prompt.
				return;
			}

			// The edited text is already in the row, so an account's name is compared with the one
			// it keeps; an unchanged name needs no confirmation. Folders are renamed by
			// TreeListControlView_CellValueChanging.
			if (e.Row is not MailTreeBaseVM oldNode || oldNode is not MailAccountVM account
				|| oldNode.Name == KeptAccountName(account))
			{
				return;
			}

			var message = await Message.Services.Locator.GetAlertMessageService().GetAlertMessage("EMM009");

			if (MessageBoxHelper.ResultInformation(MessageBoxButton.OKCancel, ResultBoxIconType.Question, message) == false)
			{
				// Declined: the tree shows the kept name again.
				oldNode.SetNameWithoutUpdate(KeptAccountName(account));
				return;
			}

			// The update task is not awaited; the handler returns as soon as the update starts.
			_ = oldNode switch
			{
				MailAccountVM accountNode => accountNode.IsOffice365 ? accountNode.UpdateAccountAsync() : accountNode.UpdateAccountAsync(),
				MailFolderVM folderNode => folderNode.UpdateFolderAsync(),
				_ => (Task)default!
			};
		}
		#endregion

		#region TreeListDragDropManage
		private void TreeListDragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
		{
			var vm = this;

			var node = e.TargetNode?.Content as MailTreeBaseVM;
			// Set even when no node is under the pointer, so the view model always holds the
			// current drop target or null.
			vm.ViewModel.TargetMailTreeBaseVM = node;

			if (vm.ViewModel.TargetMailTreeBaseVM is not null)
			{
				// Only message rows dragged from the mail grid get dragging info; other drag
				// sources leave it untouched.
				if ((e.SourceManager is MailGridDragDropManager sourceManager && e.DraggingRows.Count > 0 && e.DraggingRows[0] is MessageBaseVM) == false)
				{
					return;
				}

				// Passes whether left Ctrl is down and how many rows are dragged, with the
				// tree-expanded context, to the grid's drag manager.
				sourceManager.SetDraggingInfo(Keyboard.IsKeyDown(Key.LeftCtrl), e.DraggingRows.Count, MailDraggingInfoContext.TreeExpanded);
			}
		}
		#endregion
		#endregion
	}
}
