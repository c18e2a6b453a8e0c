/*
 * Connects a DevExpress grid of mail messages to a MailFolderVM and turns grid activity into the
 * control's own events. Dependency-property callbacks react to folder, total-count and layout
 * changes. Loaded and Unloaded add and remove the main window's DateChanged handler and the
 * folder's ThreadMessageReplacing handler. The IDataItemModel methods report total and fetched
 * counts and fetch more messages. Focus changes, clicks, double clicks, the Delete key and the
 * delete button are raised through the control's handler delegates.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using System.Collections.Generic;
using LanvaNo.Converters;
using LanvaNo.Types.Option;
using System.ComponentModel.DataAnnotations;
using DevExpress.Xpf.Grid;

namespace LanvaNo.Controls.Mail
{
    public partial class MailItemListControl : UserControl, IDataItemModel
    {
        /// <summary>
        /// This event has no storage of its own: subscribers are added to GeneralEventHandler, so
        /// whatever invokes that delegate reaches them.
        /// </summary>
        public event EventHandler SpamButtonItemClick
        {
            add { this.GeneralEventHandler += value; }
            remove { this.GeneralEventHandler -= value; }
        }
		/// <summary>
		/// A new total changes the scroll range, so the scroll bar is recalculated and the grid's
		/// scroll info refreshed; if d is not this control, nothing happens.
		/// </summary>
		private static void TotalMessageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var currentControl = d as MailItemListControl;

			currentControl?.UpdateScrollBar(true);
		}

        /// <summary>
        /// Reads the new folder's first page, and moves the replacement subscription from the old
        /// folder to the new one. Before loading no subscription is moved, since the Loaded handler subscribes.
        /// </summary>
        private static void FolderVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentControl = d as MailItemListControl;
            if (currentControl != null)
            {
                // A null new folder loads nothing, but once the control is loaded the old folder
                // is still unsubscribed below.
                if (e.NewValue is MailFolderVM folderVM)
                {
                    currentControl.LoadFirstPage(folderVM);
                }
                bool isLoaded = currentControl.IsLoaded;
                if (isLoaded)
                {
                    var oldFolderVM = e.OldValue as MailFolderVM;
                    if (oldFolderVM != null)
                    {
                        // Dropping the old folder's handler stops replacements in a folder no
                        // longer shown from changing this grid's current item or selection.
                        oldFolderVM.ThreadMessageReplacing -= currentControl.FolderVM_ThreadMessageReplacing;
                    }

                    var newFolderVM = e.NewValue as MailFolderVM;
                    if (newFolderVM != null)
                    {
                        newFolderVM.ThreadMessageReplacing += currentControl.FolderVM_ThreadMessageReplacing;
                    }
                }
            }
        }

        private static void MessageLayoutOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentControl = d as MailItemListControl;
            if (currentControl != null)
            {
                var newValue = e.NewValue;
                // The scroll bar is refreshed for any new value; only a LayoutOption value is
                // passed on to LayoutOptionControl.
                currentControl.UpdateScrollBar(true);
                if (newValue is LayoutOption)
                {
                    var layoutOption = (LayoutOption)newValue;
                    currentControl.LayoutOptionControl.LayoutOption = layoutOption;
                }
            }
        }
        #region Constructor
        public MailItemListControl()
        {
            InitializeComponent();
            // Rows are MailUtil.ItemHeight high, and wiLoading is handed over with the grid and
            // scroll bar; UpdateScrollBar delegates its recalculation to this handler.
            this.scrollBarHandler = new ScrollBarGridControlHandler(ScrollBar, GcGridControl, MailUtil.ItemHeight, wiLoading, this);
            // The toolbar's label submenus are filled as they open.
            this.bsiApplyLabel.SubmenuOpened += (sender, e) => UpdateLabelMenus();
            this.bsiRemoveFromLabel.SubmenuOpened += (sender, e) => UpdateLabelMenus();
        }
        #endregion
        private void UcControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (GcGridControl != null)
            {
                // Refreshing on every load covers any DateChanged raised while the control was
                // unloaded and not subscribed.
                GcGridControl.RefreshData();
            }

            bool isCurrentControl = IsCurrentControl;
            // Only the current control listens for date changes; Unloaded makes the same check
            // before removing the handler.
            if (isCurrentControl)
            {
                var mainWindow = CommonUtil.MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.DateChanged += this.MailItemListControl_DateChanged;
                }
            }

            var folderVM = this.FolderVM;
            if (folderVM != null)
            {
                // Removing first keeps exactly one subscription, even if FolderVMChanged already
                // subscribed or Loaded runs twice; removing a handler that is not attached does
                // nothing.
                folderVM.ThreadMessageReplacing -= this.FolderVM_ThreadMessageReplacing;
                folderVM.ThreadMessageReplacing += this.FolderVM_ThreadMessageReplacing;
            }
        }
        
        #region IDataItemModelのメソッド

        //表示対象の全体の件数を取得する処理
        public int GetTotalItemCount()
        {
            // The shown folder's total; without a folder, the one given to the control.
            return this.FolderVM?.TotalMessageCount ?? TotalMessageCount;
        }

        //追加済みの件数を取得する処理
        public int? GetFetchedItemCount()
        {
            var folderVM = this.FolderVM;
            if (folderVM == null)
            {
                // With no folder the fetched count is null rather than zero.
                return default;
            }
            // Counts only messages already loaded, e.g. 50 of a folder whose total is 300.
            return new int?(folderVM.ThreadMessages.Count);
        }

        //その他件数を増やす処理
        public async Task FetchMoreItems(int count)
        {
            // The fetch runs inside CommonUtil.ForModerateLoadingTransaction; without a folder the
            // delegate does nothing, and count is passed through unchanged.
            await CommonUtil.ForModerateLoadingTransaction(async delegate()
            {
                var folderVM = this.FolderVM;
                if (folderVM != null)
                {
                    await folderVM.FetchMoreMessages(count);
                }
            });
        }

        //表示対象を取得中かどうか
        public bool IsFetchingItems()
        {
            // With no folder this reports true, the same answer as a folder in the middle of a
            // fetch.
            return this.FolderVM?.IsFetching ?? true;
        }
        private void MailItemListControl_DateChanged()
        {
			if (GcGridControl == null)
			{
				return;
			}

            GcGridControl.RefreshData();
        }
        private void UcControl_Unloaded(object sender, RoutedEventArgs e)
        {
            bool isCurrentControl = IsCurrentControl;
            if (isCurrentControl)
            {
                var mainWindow = CommonUtil.MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.DateChanged -= this.MailItemListControl_DateChanged;
                }
            }
            var folderVM = this.FolderVM;
            if (folderVM != null)
            {
                folderVM.ThreadMessageReplacing -= this.FolderVM_ThreadMessageReplacing;
            }
        }

        /// <summary>
        /// Searches only the messages already fetched for the first one whose Sid equals messageId;
        /// an id outside them returns false and leaves the grid untouched.
        /// </summary>
        public bool SelectMessage(string messageId)
        {
            GridRowInfo gridRowInfo = null;
            var observableCollection = this.ThreadMessages;
            var firstOrDefault = ((observableCollection != null) ? observableCollection.FirstOrDefault((MailMessageVM x) => x.Sid == messageId) : null);
            var mailMessageVM = firstOrDefault;
            if (mailMessageVM != null)
            {
                GcGridControl.SelectedItem = mailMessageVM;
                // The row scrolled to is the first visible row read after the selection is set.
                gridRowInfo = this.TvTableView.GetVisibleRows().FirstOrDefault<GridRowInfo>();
                GcGridControl.CurrentItem = mailMessageVM;
                
                if (gridRowInfo != null)
                {
                    TvTableView.ScrollIntoView(gridRowInfo.Key);
                }

                return true;
            }
            return false;
        }

        private void GcGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            var eventState = new CurrentItemState();
            eventState.Owner = this;
            eventState.EventArgs = e;
            // When IsNotAllSelect holds for the focused row, group-row handling runs before the
            // checks below.
            bool isNotAllSelect = CommonUtil.IsNotAllSelect(GcGridControl, this.TvTableView.FocusedRowHandle);
            if (isNotAllSelect)
            {
                eventState.HandleGroupRow();
                eventState.CompleteGroupRow();
            }
            // The old item equal to the current one means nothing changed, so no event is raised.
            if (eventState.EventArgs.OldItem == GcGridControl.CurrentItem)
            {
                return;
            }
            // In the vertical split layout a new message is reported from the mouse-up handler, so
            // only clearing the current item is raised here.
            if (this.MessageLayoutOption == LayoutOption.Split_Vertical)
            {
                if (eventState.EventArgs.NewItem != null)
                {
                    return;
                }
            }
            // Posting through the dispatcher runs RaiseSelectionChanged after the grid finishes
            // this event instead of inside it.
            Application.Current.Dispatcher.BeginInvoke(new Action(eventState.RaiseSelectionChanged));
        }
        private void FolderVM_ThreadMessageReplacing(object sender, ValueTuple<MailMessageVM, MailMessageVM> e)
        {
            // Item1 is the message being replaced and Item2 its replacement; selection is read
            // before anything changes.
            var selectedMessages = this.SelectedItems;
            bool wasSelected = selectedMessages.Contains(e.Item1);
            if (this.GcGridControl.CurrentItem == e.Item1)
            {
                this.GcGridControl.CurrentItem = e.Item2;
                if (this.MessageLayoutOption == LayoutOption.Split_Vertical)
                {
                    EventHandler<MailMessageVM> currentMailItemReplaced = this.CurrentMailItemReplacedHandler;
                    if (currentMailItemReplaced != null)
                    {
                        // Only in the vertical split layout are CurrentMailItemReplacedHandler
                        // subscribers told about the replacement as the current item.
                        currentMailItemReplaced(this, e.Item2);
                    }
                }
            }
            if (wasSelected)
            {
                // The replacement is added to the selected list and the whole list is reapplied;
                // e.g. with A and B selected and A replaced by A2, the list A, B, A2 is passed on.
                selectedMessages.Add(e.Item2);
                this.SelectMessages(selectedMessages);
            }
        }
        private void SelectMessages(List<MailMessageVM> messages)
        {
            // The unselect and the row-by-row selects run between BeginDataUpdate and
            // EndDataUpdate; the finally block ends the update even if a select throws.
            this.GcGridControl.BeginDataUpdate();
            try
            {
                this.GcGridControl.UnselectAll();
                foreach (var mailMessageVM in messages)
                {
                    this.GcGridControl.SelectItem(this.GcGridControl.FindRow(mailMessageVM));
                }
            }
            finally
            {
                this.GcGridControl.EndDataUpdate();
            }
        }
        private void GcGridControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete with at least one selected message raises the same PlainEventHandler delegate
            // as the delete button, passing the key arguments.
            if (e.Key == Key.Delete && this.SelectedItems.Any())
            {
                EventHandler deleteButtonItemClick = this.PlainEventHandler;
                if (deleteButtonItemClick != null)
                {
                    deleteButtonItemClick(this, e);
                }
            }
        }
        //リスト上でボタンが押された際に動作する処理
        private void TvTableView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            object obj = this.GcGridControl.CurrentItem;
            if (obj == null)
            {
                // With no current item and IsNotAllSelect true for the focused row, the spam
                // button is shown and the focused row becomes selected and current, and nothing
                // else happens.
                bool isNotAllSelect = CommonUtil.IsNotAllSelect(GcGridControl, this.TvTableView.FocusedRowHandle);
                if (isNotAllSelect)
                {
                    this.TvTableView.ShowSpamButtonItem();
                    this.GcGridControl.SelectedItem = this.GcGridControl.GetRow(this.TvTableView.FocusedRowHandle);
                    this.GcGridControl.CurrentItem = this.GcGridControl.SelectedItem;
                    return;
                }
            }

            if (this.MessageLayoutOption == LayoutOption.Split_Vertical)
            {
                // In the vertical split layout the clicked message is raised through
                // MailItemSelectedHandler and the mouse event is marked handled; a focused row
                // that is not a MailMessageVM raises nothing.
                var mailMessageVM = this.GcGridControl.GetFocusedRow() as MailMessageVM;
                if (mailMessageVM != null)
                {
                    EventHandler<MailMessageVM> mailItemSelected = this.MailItemSelectedHandler;
                    if (mailItemSelected != null)
                    {
                        mailItemSelected(this, mailMessageVM);
                    }
                    e.Handled = true;
                }
            }
        }
        private void UpdateScrollBar(bool refreshGridControl = false)
        {
            // The handler recalculates on every call; the grid's scroll info is refreshed only
            // when asked, and both property callbacks ask.
            this.scrollBarHandler.UpdateScrollBar();

            if (refreshGridControl)
            {
                this.GcGridControl.RefreshScrollBarInfo();
            }
        }
        //リスト上でダブルクリックした際に動作する処理
        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only rows for which IsNotAllSelect is false raise the double-click event.
            if (!CommonUtil.IsNotAllSelect(GcGridControl, e.HitInfo.RowHandle))
            {
                EventHandler<MailMessageVM> eventHandler = this.MailItemDoubleClickHandler;
                if (eventHandler != null)
                {
                    // The row comes from the clicked row handle; if it is not a MailMessageVM,
                    // subscribers receive null.
                    var arg = e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as MailMessageVM;
                    eventHandler(this, arg);
                }
            }
        }
        private void DeleteButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            EventHandler deleteButtonItemClick = this.PlainEventHandler;
            // With no subscribers the click is ignored; otherwise handlers get the click
            // arguments, where the Delete key passes key arguments.
            if (deleteButtonItemClick == null)
            {
                return;
            }
            deleteButtonItemClick(this, e);
        }
        #endregion
    }
}
