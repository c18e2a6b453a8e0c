/*
 * Shows a folder's draft messages in a DevExpress grid with a separate scroll bar, and reports
 * user actions to the host through events. The host supplies the list, counts, busy flags, folder
 * view model and layout option through dependency properties. Changes to TotalMessageCount and
 * MessageLayoutOption are pushed to the scroll bar through a ScrollBarGridControlHandler, which
 * the constructor builds with the grid, the bar and the control itself. The IDataItemModel methods
 * read counts and fetch state from FolderVM. Selection handling keeps focus off group rows and
 * raises MailItemSelected later, through the dispatcher.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Converters.Project;
using LanvaNo.Types.LiteDB;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Circulation;
using Jaldevo.App.Tools;
using LanvaNo.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>
    /// CirculationDraftMailListControl.xaml
    /// </summary>
    public partial class CirculationDraftMailListControl : UserControl, IDataItemModel
    {
        /// <summary>
        /// Built once in the constructor from the named ScrollBar, grid and loading indicator.
        /// Every UpdateScrollBar call goes through it.
        /// </summary>
        private readonly ScrollBarGridControlHandler scrollBarHandler;

        /// <summary>
        /// Direct cast, so it throws InvalidCastException when DataContext holds another type, and
        /// yields null when DataContext is null.
        /// </summary>
        private CirculationVM ViewModel => (CirculationVM)DataContext;

        #region IN OUT Parameters
        public ObservableCollection<CirculationDraftMessageVM> DraftMessageList
        {
            get { return (ObservableCollection<CirculationDraftMessageVM>)GetValue(DraftMessageListProperty); }
            set { SetValue(DraftMessageListProperty, value); }
        }

        /// <summary>
        /// The metadata default resolves to null, so the list is null until the host binds one.
        /// </summary>
        public static readonly DependencyProperty DraftMessageListProperty =
            DependencyProperty.Register("DraftMessageList", typeof(ObservableCollection<CirculationDraftMessageVM>)
                , typeof(CirculationDraftMailListControl)
                , new PropertyMetadata(default(CirculationDraftMessageVM)));

        public bool IsUpdatingMessages
        {
            get { return (bool)GetValue(IsUpdatingMessagesProperty); }
            set { SetValue(IsUpdatingMessagesProperty, value); }
        }

        public static readonly DependencyProperty IsUpdatingMessagesProperty =
                        DependencyProperty.Register("IsUpdatingMessages"
                            , typeof(bool)
                            , typeof(CirculationDraftMailListControl),
                            new PropertyMetadata(false));

        public bool IsFetching
        {
            get { return (bool)GetValue(IsFetchingProperty); }
            set { SetValue(IsFetchingProperty, value); }
        }

        public static readonly DependencyProperty IsFetchingProperty =
                        DependencyProperty.Register("IsFetching"
                            , typeof(bool)
                            , typeof(CirculationDraftMailListControl),
                            new PropertyMetadata(false));


        public int TotalMessageCount
        {
            get { return (int)GetValue(TotalMessageCountProperty); }
            set { SetValue(TotalMessageCountProperty, value); }
        }

        /// <summary>
        /// The change callback refreshes the scroll bar on every count change. Grid data is not
        /// reloaded on this path.
        /// </summary>
        public static readonly DependencyProperty TotalMessageCountProperty =
                DependencyProperty.Register("TotalMessageCount", typeof(int)
                    , typeof(CirculationDraftMailListControl),
                    new PropertyMetadata(new PropertyChangedCallback(TotalMessageCountChanged)));


        /// <summary>
        /// Static callback shared by all instances. It updates only the control whose property
        /// changed.
        /// </summary>
        private static void TotalMessageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CirculationDraftMailListControl control)
            {
                control.UpdateScrollBar();
            }
        }

        public bool IsTotalCountLimitOver
        {
            get { return (bool)GetValue(IsTotalCountLimitOverProperty); }
            set { SetValue(IsTotalCountLimitOverProperty, value); }
        }

        public static readonly DependencyProperty IsTotalCountLimitOverProperty =
                        DependencyProperty.Register("IsTotalCountLimitOver"
                            , typeof(bool)
                            , typeof(CirculationDraftMailListControl),
                            new PropertyMetadata(false));


        public CirculationFolderVM FolderVM
        {
            get { return (CirculationFolderVM)GetValue(FolderVMProperty); }
            set { SetValue(FolderVMProperty, value); }
        }

        public static readonly DependencyProperty FolderVMProperty =
            DependencyProperty.Register("FolderVM"
                , typeof(CirculationFolderVM)
                , typeof(CirculationDraftMailListControl),
                new PropertyMetadata(default(CirculationFolderVM)));

        public string HighlightKeyword
        {
            get { return (string)GetValue(HighlightKeywordProperty); }
            set { SetValue(HighlightKeywordProperty, value); }
        }

        public static readonly DependencyProperty HighlightKeywordProperty =
                        DependencyProperty.Register("HighlightKeyword"
                            , typeof(string)
                            , typeof(CirculationDraftMailListControl),
                            new PropertyMetadata(null));

        public LayoutOption? MessageLayoutOption
        {
            get { return (LayoutOption?)GetValue(MessageLayoutOptionProperty); }
            set { SetValue(MessageLayoutOptionProperty, value); }
        }
        public static readonly DependencyProperty MessageLayoutOptionProperty =
                        DependencyProperty.Register("MessageLayoutOption"
                            , typeof(LayoutOption?)
                            , typeof(CirculationDraftMailListControl)
                            , new PropertyMetadata(null, MessageLayoutOptionChanged));

        /// <summary>
        /// A layout change refreshes the scroll bar and also reloads grid data. The option is
        /// copied to LayoutOptionControl only when the new value is non-null, so setting null
        /// leaves that control's option as it was.
        /// </summary>
        private static void MessageLayoutOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CirculationDraftMailListControl control)
            {
                control.UpdateScrollBar(true);

                if (e.NewValue is LayoutOption option)
                {
                    control.LayoutOptionControl.LayoutOption = option;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The argument can be null, because it is taken from the grid's CurrentItem with an "as"
        /// cast.
        /// </summary>
        public event EventHandler<CirculationDraftMessageVM> MailItemSelected;

        public event EventHandler<CirculationDraftMessageVM> MailItemDoubleClick;

        public event EventHandler<LayoutOption> LayoutOptionSelected;

        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because the handler needs ScrollBar, GcGridControl
        /// and wiLoading, which it creates.
        /// </summary>
        public CirculationDraftMailListControl()
        {
            InitializeComponent();

            scrollBarHandler = new ScrollBarGridControlHandler(ScrollBar, GcGridControl, 10, wiLoading, this);
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Removing the handler before adding it keeps repeated Loaded events from subscribing
        /// twice. The main window is skipped in the designer.
        /// </summary>
        private void UcDraftMailList_Loaded(object sender, RoutedEventArgs e)
        {
            if (GcGridControl != null)
            {
                GcGridControl.RefreshRows();
            }

            if (DesignerProperties.GetIsInDesignMode(this) is false)
            {
                MainWindow window = App.MainWindowInstance;
                if (window != null)
                {
                    window.DateChanged -= CirculationDraftMailListControl_DateChanged;
                    window.DateChanged += CirculationDraftMailListControl_DateChanged;
                }
            }
        }

        /// <summary>
        /// Unsubscribes so the main window's DateChanged no longer calls into a control that has
        /// left the tree.
        /// </summary>
        private void UcDraftMailList_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) is false)
            {
                MainWindow window = App.MainWindowInstance;
                if (window != null)
                {
                    window.DateChanged -= CirculationDraftMailListControl_DateChanged;
                }
            }
        }



        public int GetTotalItemCount()
        {
            return TotalMessageCount;
        }

        /// <summary>
        /// Returns null when no folder is bound. Otherwise it returns the folder draft manager's
        /// MessageCount.
        /// </summary>
        public int? GetFetchedItemCount()
        {
            CirculationFolderVM viewModel = FolderVM;
            return viewModel == null ? null : new int?(viewModel.DraftMessageMgr.MessageCount);
        }

        /// <summary>
        /// Does nothing when no folder is bound. Otherwise the folder's FetchMoreMessages does the
        /// loading.
        /// </summary>
        public async Task FetchMoreItems(int count)
        {
            if (FolderVM == null)
                return;

            await FolderVM.FetchMoreMessages(count);
        }

        /// <summary>
        /// Reports false when FolderVM is null.
        /// </summary>
        public bool IsFetchingItems()
        {
            return FolderVM?.DraftMessageMgr.IsFetchingMessages == true;
        }

        /// <summary>
        /// Redraws the existing rows without reloading data. It returns early if the grid does not
        /// exist yet.
        /// </summary>
        private void CirculationDraftMailListControl_DateChanged()
        {
            if (GcGridControl == null)
                return;

            GcGridControl.RefreshRows();
        }

        /// <summary>
        /// Every collapse request is refused, so group rows always stay expanded.
        /// </summary>
        private void GcGridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            e.Allow = false;
            e.Handled = true;
        }

        /// <summary>
        /// If focus lands on a group row, focus is first moved off it and the current item is
        /// resynced. No event is raised when the item did not change. In Single layout a move to a
        /// non-null item raises nothing here, so there only a click on the focused row, or a change
        /// to null, reaches MailItemSelected.
        /// </summary>
        private void GcGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Runs through the dispatcher, so it reads CurrentItem after the grid has finished
            // this change, not e.NewItem.
            void updateAction()
            {
                MailItemSelected?.Invoke(this, GcGridControl.CurrentItem as CirculationDraftMessageVM);
            }

            // Moves focus off the group row in the direction of travel, comparing visible indices.
            // For example, with the old item at 5 and a group row at 3, focus steps back to 2. A
            // group row at 0 has no row above it, so focus moves down one instead. If focus moved
            // down, it goes to the next row.
            void checkRowSelected()
            {
                int oldIndex = GcGridControl.GetRowVisibleIndexByHandle(GcGridControl.FindRow(e.OldItem));
                int focusedIndex = GcGridControl.GetRowVisibleIndexByHandle(TvTableView.FocusedRowHandle);

                if (focusedIndex < oldIndex)
                {
                    if (focusedIndex > 0)
                    {
                        TvTableView.MovePrevRow();
                        return;
                    }

                    TvTableView.MoveFocusedRow(1);
                    return;
                }

                TvTableView.MoveNextRow();
            }

            // A negative focused handle means focus is still not on a data row, so the old item is
            // restored. Otherwise the grid selects the focused row and makes it current.
            void restoreCurrentItem()
            {
                if (TvTableView.FocusedRowHandle < 0)
                {
                    GcGridControl.SelectedItem = e.OldItem;
                    GcGridControl.CurrentItem = e.OldItem;
                    return;
                }

                GcGridControl.SelectedItem = GcGridControl.GetRow(TvTableView.FocusedRowHandle);
                GcGridControl.CurrentItem = GcGridControl.SelectedItem;
            }

            if (GcGridControl.IsGroupRowHandle(TvTableView.FocusedRowHandle))
            {
                checkRowSelected();
                restoreCurrentItem();
            }

            if (e.OldItem == GcGridControl.CurrentItem)
                return;

            if (MessageLayoutOption == LayoutOption.Single && e.NewItem != null)
                return;

            Application.Current.Dispatcher.BeginInvoke(new Action(updateAction));
        }

        /// <summary>
        /// Only non-negative handles, which are data rows, can be selected, so group rows never
        /// become selected.
        /// </summary>
        private void TvTableView_CanSelectRow(object sender, CanSelectRowEventArgs e)
        {
            e.CanSelectRow = e.RowHandle >= 0;
        }

        /// <summary>
        /// Mirrors the grid's vertical scroll delta onto the separate ScrollBar, except when the
        /// delta is exactly 10. Exceptions are logged and not rethrown.
        /// </summary>
        private void TableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (e.VerticalChange != 10)
                {
                    ScrollBar.ChangeValueBy(e.VerticalChange);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Called with the default false for count changes and with true for layout changes, which
        /// also reload grid data.
        /// </summary>
        private void UpdateScrollBar(bool refreshGridControl = false)
        {
            scrollBarHandler.UpdateScrollBar();

            if (refreshGridControl)
            {
                GcGridControl.RefreshData();
            }
        }

        /// <summary>
        /// Raises the event only when the hit row holds a draft. Group rows and empty space are
        /// ignored.
        /// </summary>
        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.Source.DataControl.GetRow(e.HitInfo.RowHandle) is CirculationDraftMessageVM vm)
            {
                MailItemDoubleClick?.Invoke(this, vm);
            }
        }

        /// <summary>
        /// When nothing is current and focus sits on a group row, the click moves focus to the next
        /// row and selects it. The click is not marked handled, so the grid still processes it.
        /// </summary>
        private void TvTableView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GcGridControl.CurrentItem == null && GcGridControl.IsGroupRowHandle(TvTableView.FocusedRowHandle))
            {
                TvTableView.MoveNextRow();
                GcGridControl.SelectedItem = GcGridControl.GetRow(TvTableView.FocusedRowHandle);
                GcGridControl.CurrentItem = GcGridControl.SelectedItem;
                return;
            }

            // In FIT layout a click on the row that is already focused re-raises the selection, so
            // the draft opens again; a click on another row is left to the grid.
            if (MessageLayoutOption == LayoutOption.Single
                && TvTableView.GetRowHandleByMouseEventArgs(e) == TvTableView.FocusedRowHandle
                && GcGridControl.GetFocusedRow() is CirculationDraftMessageVM vm)
            {
                // Marking the click handled stops the grid from treating it as a new selection.
                MailItemSelected?.Invoke(this, vm);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Flips the starred flag using the value read at click time. The image's DataContext must
        /// be a draft, or the click does nothing.
        /// </summary>
        private async void DiStarred_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DXImage image && image.DataContext is CirculationDraftMessageVM vm)
            {
                await vm.SetStarred(!vm.IsStarred);
            }
        }

        /// <summary>
        /// The selection is copied to a list before the first await, so changes to the selection
        /// during deletion do not affect the loop. Drafts are moved one at a time. A null selection
        /// gives an empty list.
        /// </summary>
        private async void DeleteButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            List<CirculationDraftMessageVM> viewModels = GcGridControl.SelectedItems?.Cast<CirculationDraftMessageVM>().ToList() ?? new List<CirculationDraftMessageVM>();

            foreach (CirculationDraftMessageVM viewModel in viewModels)
            {
                await viewModel.MoveToForeverDelete();
            }
        }

        /// <summary>
        /// Only forwards the choice. MessageLayoutOption is not changed here, so a new layout takes
        /// effect only when the host sets the property.
        /// </summary>
        private void LayoutOptionControl_LayoutOptionClick(object sender, LayoutOption option)
        {
            LayoutOptionSelected?.Invoke(this, option);
        }
        #endregion
    }
}
