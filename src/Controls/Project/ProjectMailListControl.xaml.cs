/*
 * Shows a project's messages in a DevExpress grid and passes the user's actions to a host control
 * as events, leaving the actions themselves to the host. The host feeds the control through
 * dependency properties: the message list, the totals, the current project item and the layout
 * option. The control passes itself to a ScrollBarGridControlHandler as an IDataItemModel, and the
 * count and fetch methods answer that handler from the current ProjectItemVM. Focus changes skip
 * group rows and raise MailItemSelected later on the dispatcher; with the OFF layout, a mouse-up
 * raises it instead. The grid subscribes to the main window's DateChanged on Loaded and
 * unsubscribes on Unloaded, and it switches to wide mode when its width crosses a threshold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using LanvaNo.Converters.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Utils;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Controls.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows;
using LanvaNo.Windows.Project;
using DevExpress.Mvvm.UI;
using LanvaNo.Converters.Project;
using LanvaNo.Properties;
using LanvaNo.ViewModel.Label;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Net.Http;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectMailListControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectMailListControl : UserControl, IDataItemModel
    {

        /// <summary>
        /// Width thresholds compared against TvTableView.ActualWidth in UpdateWideMode; the larger
        /// one applies when ShowOwner is true.
        /// </summary>
        private const int MinWideModeWidth = 800;
        private const int MinWideModeWidthWithOwner = 900;
        /// <summary>
        /// Remembers the mode last applied, so SetWideMode runs only when the width crosses a
        /// threshold and not on every resize.
        /// </summary>
        private bool isWideMode = false;
        /// <summary>
        /// Built in the constructor after InitializeComponent, because it needs the named
        /// ScrollBar, grid and loading indicator.
        /// </summary>
        private readonly ScrollBarGridControlHandler scrollBarHandler;

        #region property

        /// <summary>
        /// Casts DataContext directly; a DataContext of another type throws InvalidCastException,
        /// and a null one yields null.
        /// </summary>
        private ProjectVM ViewModel => (ProjectVM)DataContext;

        /// <summary>
        /// Builds a new list on each access, so handlers that read it several times enumerate the
        /// grid selection each time; the cast throws if a selected row isn't a ProjectMessageVM.
        /// </summary>
        public List<ProjectMessageVM> SelectedItems => GcGridControl.SelectedItems.Cast<ProjectMessageVM>().ToList();

        /// <summary>
        /// Null when focus is on a group row or on a row that isn't a ProjectMessageVM.
        /// </summary>
        public ProjectMessageVM SelectedMessageVM => GcGridControl.GetFocusedRow() as ProjectMessageVM;

        public ProjectVM ProjectVM
        {
            get => (ProjectVM)GetValue(ProjectVMProperty);
            set => SetValue(ProjectVMProperty, value);
        }

        public ObservableCollection<ProjectMessageVM> MessageList
        {
            get => (ObservableCollection<ProjectMessageVM>)GetValue(MessageListProperty);
            set => SetValue(MessageListProperty, value);
        }

        public bool IsUpdatingMessages
        {
            get => (bool)GetValue(IsUpdatingMessagesProperty);
            set => SetValue(IsUpdatingMessagesProperty, value);
        }

        public bool IsFetching
        {
            get => (bool)GetValue(IsFetchingProperty);
            set => SetValue(IsFetchingProperty, value);
        }

        public int TotalMessageCount
        {
            get => (int)GetValue(TotalMessageCountProperty);
            set => SetValue(TotalMessageCountProperty, value);
        }

        public bool IsTotalCountLimitOver
        {
            get => (bool)GetValue(IsTotalCountLimitOverProperty);
            set => SetValue(IsTotalCountLimitOverProperty, value);
        }

        public int TotalThreadMessageCount
        {
            get => (int)GetValue(TotalThreadMessageCountProperty);
            set => SetValue(TotalThreadMessageCountProperty, value);
        }

        public ProjectItemVM ProjectItemVM
        {
            get => (ProjectItemVM)GetValue(ProjectItemVMProperty);
            set => SetValue(ProjectItemVMProperty, value);
        }

        public string HighlightKeyword
        {
            get => (string)GetValue(HighlightKeywordProperty);
            set => SetValue(HighlightKeywordProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public LayoutOption? MessageLayoutOption
        {
            get => (LayoutOption?)GetValue(MessageLayoutOptionProperty);
            set => SetValue(MessageLayoutOptionProperty, value);
        }

        public bool ShowOwner
        {
            get => (bool)GetValue(ShowOwnerProperty);
            set => SetValue(ShowOwnerProperty, value);
        }

        #endregion

        #region event

        public event EventHandler<ProjectMessageVM> MailItemSelected;
        public event EventHandler<ProjectMessageVM> MailItemDoubleClick;
        public event EventHandler<LayoutOption> LayoutOptionSelected;

        #endregion

        #region ebent callback

        public event EventHandler DeleteButtonItemClick;
        public event ItemClickEventHandler MarkAsReadButtonItemClick;
        public event ItemClickEventHandler MarkAsUnreadButtonItemClick;
        public event ItemClickEventHandler ReplyButtonItemClick;
        public event ItemClickEventHandler ReplyAllButtonItemClick;
        public event ItemClickEventHandler ForwardButtonItemClick;
        public event ItemClickEventHandler ViewSourceButtonItemClick;
        public event ItemClickEventHandler AddCommentButtonItemClick;
        public event ItemClickEventHandler RemoveFromLabelButtonItemClick;
        public event ItemClickEventHandler ApplyLabelButtonItemClick;
        public event ItemClickEventHandler RemoveFromAllLabelsButtonItemClick;
        public event ItemClickEventHandler NewLabelButtonItemClick;
        public event ItemClickEventHandler CopyToNewProjectButtonItemClick;
        public event ItemClickEventHandler CopyToProjectButtonItemClick;

        #endregion

        public static readonly DependencyProperty ProjectVMProperty = DependencyProperty.Register(
            "ProjectVM",
            typeof(ProjectVM),
            typeof(ProjectMailListControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty MessageListProperty = DependencyProperty.Register(
            "MessageList",
            typeof(ObservableCollection<ProjectMessageVM>), 
            typeof(ProjectMailListControl), 
            new PropertyMetadata());

        /// <summary>
        /// Changes go to IsUpdatingChanged, which refreshes the grid once an update finishes.
        /// </summary>
        public static readonly DependencyProperty IsUpdatingMessagesProperty = DependencyProperty.Register(
            "IsUpdatingMessages",
            typeof(bool), 
            typeof(ProjectMailListControl), 
            new PropertyMetadata(IsUpdatingChanged));

        public static readonly DependencyProperty IsFetchingProperty = DependencyProperty.Register(
            "IsFetching",
            typeof(bool),
            typeof(ProjectMailListControl));
        
        /// <summary>
        /// This and TotalThreadMessageCount share TotalMessageCountChanged, so a change to either
        /// total resizes the scroll bar.
        /// </summary>
        public static readonly DependencyProperty TotalMessageCountProperty = DependencyProperty.Register(
            "TotalMessageCount",
            typeof(int),
            typeof(ProjectMailListControl),
            new PropertyMetadata(TotalMessageCountChanged));

        public static readonly DependencyProperty IsTotalCountLimitOverProperty = DependencyProperty.Register(
            "IsTotalCountLimitOver",
            typeof(bool),
            typeof(ProjectMailListControl));
        
        public static readonly DependencyProperty TotalThreadMessageCountProperty = DependencyProperty.Register(
            "TotalThreadMessageCount",
            typeof(int),
            typeof(ProjectMailListControl),
            new PropertyMetadata(TotalMessageCountChanged));
        
        /// <summary>
        /// A new project item re-checks wide mode.
        /// </summary>
        public static readonly DependencyProperty ProjectItemVMProperty = DependencyProperty.Register(
            "ProjectItemVM", 
            typeof(ProjectItemVM), 
            typeof(ProjectMailListControl),
            new PropertyMetadata(ProjectItemVMChanged));
        
        public static readonly DependencyProperty HighlightKeywordProperty = DependencyProperty.Register(
            "HighlightKeyword", 
            typeof(string), 
            typeof(ProjectMailListControl));

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            "ReadOnly",
            typeof(bool), 
            typeof(ProjectMailListControl));

        /// <summary>
        /// Nullable, so the host can leave the layout unset; see MessageLayoutOptionChanged for how
        /// null is handled.
        /// </summary>
        public static readonly DependencyProperty MessageLayoutOptionProperty = DependencyProperty.Register(
            "MessageLayoutOption",
            typeof(LayoutOption?), 
            typeof(ProjectMailListControl),
            new PropertyMetadata(MessageLayoutOptionChanged));
        
        public static readonly DependencyProperty ShowOwnerProperty = DependencyProperty.Register(
            "ShowOwner", 
            typeof(bool), 
            typeof(ProjectMailListControl));

        /// <summary>
        /// Updates the scroll bar without refreshing the grid, because only the total row count has
        /// changed.
        /// </summary>
        private static void TotalMessageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ProjectMailListControl target))
            {
                return;
            }
            target.UpdateScrollBar();
        }

        /// <summary>
        /// Unlike a count change, a layout change also refreshes the grid. A null new value stops
        /// after the refresh, so LayoutOptionControl keeps whatever option it showed before.
        /// </summary>
        private static void MessageLayoutOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ProjectMailListControl target))
            {
                return;
            }
            target.UpdateScrollBar(true);
            if (!(e.NewValue is LayoutOption view))
            {
                return;
            }

            target.LayoutOptionControl.LayoutOption = (LayoutOption)e.NewValue;
        }

        /// <summary>
        /// The handler receives the scroll bar, the grid, a fixed row height of
        /// MailUtil.ItemHeight, the loading indicator and this control as its data model.
        /// </summary>
        public ProjectMailListControl()
        {
            this.InitializeComponent();
            // The handler is assigned only after InitializeComponent, so property callbacks that
            // run during it see a null scrollBarHandler, which UpdateScrollBar tolerates.
            scrollBarHandler = new ScrollBarGridControlHandler(
                ScrollBar, 
                GcGridControl,
                MailUtil.ItemHeight,
                wiLoading,
                this
            );
        }

        /// <summary>
        /// Refreshes the grid and, outside the designer, listens for date changes;
        /// UcControl_Unloaded removes the same handler, so the two must stay paired.
        /// </summary>
        private void UcControl_Loaded(object sender, RoutedEventArgs e)
        {
            GcGridControl?.RefreshData();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MainWindow.GetCurrentWindow().DateChanged += ProjectMailListControl_DateChanged;
            }
        }
        
        /// <summary>
        /// With the "All" item selected, the count is the total of single messages; otherwise it is
        /// the thread total. A null item makes the comparison false, so TotalThreadMessageCount is
        /// returned. For example, IsAll true, TotalMessageCount 120 and TotalThreadMessageCount 40
        /// gives 120.
        /// </summary>
        public int GetTotalItemCount()
        {
            var itemVM = ProjectItemVM;
            return itemVM?.IsAll == true ? TotalMessageCount : TotalThreadMessageCount;
        }

        /// <summary>
        /// Null means there is no item to count. Otherwise the result is how many messages the item
        /// has loaded so far, which can be less than GetTotalItemCount.
        /// </summary>
        public int? GetFetchedItemCount()
        {
            var itemVM = ProjectItemVM;
            if (itemVM == null)
            {
                return null;
            }

            return itemVM.MessageList.Count;
        }

        /// <summary>
        /// Asks the current item to load up to count more messages; without an item it returns at
        /// once with nothing fetched.
        /// </summary>
        public async Task FetchMoreItems(int count)
        {
            var itemVM = ProjectItemVM;
            if (itemVM == null)
            {
                return;
            }
            await itemVM.FetchAsync(count);
        }

        /// <summary>
        /// With no item, this reports false, so nothing counts as fetching.
        /// </summary>
        public bool IsFetchingItems()
        {
            var itemVM = ProjectItemVM;
            bool value;
            value = itemVM?.IsFetching ?? false;

            return value == true;
        }

        /// <summary>
        /// Re-evaluates the grid rows whenever the main window raises DateChanged.
        /// </summary>
        private void ProjectMailListControl_DateChanged()
        {
            GcGridControl?.RefreshData();
        }

        /// <summary>
        /// Removes the DateChanged handler added in UcControl_Loaded; the window may already be
        /// gone, hence the null check.
        /// </summary>
        private void UcControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var mainWindow = MainWindow.GetCurrentWindow();
                if (mainWindow != null)
                {
                    mainWindow.DateChanged -= ProjectMailListControl_DateChanged;
                }
            }
        }

        /// <summary>
        /// Refreshes only on a true-to-false change, that is, when an update has just finished. For
        /// example, old true and new false with no selected row refreshes; a row that is still
        /// selected, or any other change, leaves the grid alone.
        /// </summary>
        private static void IsUpdatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ProjectMailListControl c))
            {
                return;
            }

            if (!(e.OldValue is bool oldValue) || !oldValue)
            {
                return;
            }

            if (!(e.NewValue is bool newValue) || newValue)
            {
                return;
            }

            if (c.GcGridControl.SelectedItem != null)
            {
                return;
            }
            
            c.GcGridControl.RefreshData();
        }

        /// <summary>
        /// A new item can change the columns in use, so wide mode is recomputed against the current
        /// width.
        /// </summary>
        private static void ProjectItemVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ProjectMailListControl target))
            {
                return;
            }
            target.UpdateWideMode();
        }

        /// <summary>
        /// Keeps focus off group rows and tells listeners about real selection changes. Listeners
        /// are notified only when the focused row differs from the old item, the message belongs to
        /// the current project item, and the layout isn't OFF with a new item.
        /// </summary>
        private void GcGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Moves focus off a group row in the direction the user was going. For example, old
            // row at visible index 5 and focus landing on a group row at 4 moves back to 3;
            // landing on 6 moves on to 7. At index 0 or above the first row, it steps down one row
            // instead.
            void SkipGroupRow()
            {
                var oldIndex = GcGridControl.GetRowVisibleIndexByHandle(GcGridControl.FindRow(e.OldItem));
                var focusedIndex = GcGridControl.GetRowVisibleIndexByHandle(TvTableView.FocusedRowHandle);
                if (focusedIndex <= 0)
                {
                    TvTableView.MoveFocusedRow(1);
                    return;
                }
                if (focusedIndex < oldIndex)
                {
                    TvTableView.MovePrevRow();
                    return;
                }
                TvTableView.MoveNextRow();
            }

            // A negative handle after the move means focus is still on a group row, so the old
            // item is selected again; otherwise the newly focused data row becomes both selected
            // and current.
            void RestoreSelection()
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
                SkipGroupRow();
                RestoreSelection();
            }
            
            // This also catches the case where RestoreSelection put the old item back, so no event
            // is raised for a change that was undone.
            if (e.OldItem == GcGridControl.GetFocusedRow())
            {
                return;
            }
            
            var selectedItem = SelectedMessageVM;
            if (!IsValidMailSelect(selectedItem))
            {
                return;
            }
            
            // With the OFF layout, focus moves don't open a message;
            // TvTableView_PreviewMouseLeftButtonUp raises the event on a click instead.
            if (MessageLayoutOption == LayoutOption.OFF && e.NewItem != null)
            {
                return;
            }

            // Deferred through the dispatcher so listeners run after the grid finishes the
            // current-item change.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MailItemSelected?.Invoke(this, selectedItem);
            }));
        }

        /// <summary>
        /// A missing project item or a null message counts as valid, so MailItemSelected can be
        /// raised with a null message. Otherwise the message must be in the current item's loaded
        /// list.
        /// </summary>
        private bool IsValidMailSelect(ProjectMessageVM messageVM)
        {
            if (ProjectItemVM == null || messageVM == null)
            {
                return true;
            }
            return ProjectItemVM.MessageList.Contains(messageVM);
        }

        /// <summary>
        /// A click that leaves focus on a group row with no data row moves focus to the next row
        /// and selects it. With the OFF layout, a click on a message raises MailItemSelected and
        /// marks the event handled.
        /// </summary>
        private void TvTableView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GcGridControl.GetFocusedRow() == null && GcGridControl.IsGroupRowHandle(TvTableView.FocusedRowHandle))
            {
                TvTableView.MoveNextRow();
                GcGridControl.SelectedItem = GcGridControl.GetRow(TvTableView.FocusedRowHandle);
                GcGridControl.CurrentItem = GcGridControl.SelectedItem;
                return;
            }

            // A null layout is treated as the vertical split, which, like every value but OFF, does
            // nothing on mouse-up.
            switch (MessageLayoutOption ?? LayoutOption.Split_Vertical)
            {
                case LayoutOption.OFF:
                    if (!(GcGridControl.CurrentItem is ProjectMessageVM message))
                    {
                        return;
                    }
                    if (!IsValidMailSelect(message))
                    {
                        return;
                    }
                    MailItemSelected?.Invoke(this, message);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Recomputes the scroll bar from the handler's data model; pass true when the visible rows
        /// themselves must be rebuilt, as a layout change does.
        /// </summary>
        private void UpdateScrollBar(bool refreshGridControl = false)
        {
            scrollBarHandler?.UpdateScrollBar();
            if (refreshGridControl)
            {
                GcGridControl.RefreshData();
            }
        }

        /// <summary>
        /// Looks up the row under the pointer; a group row or a non-message row yields null, and
        /// that null is passed on to listeners.
        /// </summary>
        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            MailItemDoubleClick?.Invoke(this, e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as ProjectMessageVM);
        }

        /// <summary>
        /// This and the other ItemClick handlers below re-raise the menu click with this control as
        /// sender, so the host performs the action.
        /// </summary>
        private void DeleteButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            DeleteButtonItemClick?.Invoke(this, e);
        }

        private void MarkAsReadButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            MarkAsReadButtonItemClick?.Invoke(this, e);
        }

        private void MarkAsUnreadButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            MarkAsUnreadButtonItemClick?.Invoke(this, e);
        }

        /// <summary>
        /// Only the row-cell menu is adjusted. Each read/unread and star pair shows exactly one
        /// item: if every selected message is seen, only "mark as unread" is shown. An empty
        /// selection makes All true, so the unread and unstarred items appear.
        /// </summary>
        private void TvTableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            switch (e.MenuType)
            {
                case GridMenuType.RowCell:
                    MarkAsUnreadButtonItem.IsVisible = SelectedItems.All(i => i.Seen);
                    MarkAsReadButtonItem.IsVisible = !MarkAsUnreadButtonItem.IsVisible;
                    UnstarredButtonItem.IsVisible = SelectedItems.All(i => i.Starred);
                    StarredButtonItem.IsVisible = !UnstarredButtonItem.IsVisible;
                    UpdateApplyLabelMenu();
                    UpdateRemoveFromLabelMenu();
                    TvTableView.ApplyCustomMailMenu(e, customMailMenuSeparator, bbiCustomizeMenu);
                    break;
            }
        }

        /// <summary>
        /// Clicking a row's star image toggles that message's starred state; the image's
        /// DataContext is the row's message. ReadOnly ignores the click.
        /// </summary>
        private async void DiStarred_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReadOnly)
            {
                return;
            }
            var image = sender as DXImage;
            if (image == null)
            {
                return;
            }
            if (!(image.DataContext is ProjectMessageVM messageVM))
            {
                return;
            }
            await messageVM.SetStarredAsync(!messageVM.Starred);
        }

        private void ReplyButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            ReplyButtonItemClick?.Invoke(this, e);
        }

        private void ReplyAllButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            ReplyAllButtonItemClick?.Invoke(this, e);
        }
        
        private void BbiViewSource_ItemClick(object sender, ItemClickEventArgs e)
        {
            ViewSourceButtonItemClick?.Invoke(this, e);
        }
        
        private void ForwardButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            ForwardButtonItemClick?.Invoke(this, e);
        }
        
        private void BbiAddComment_ItemClick(object sender, ItemClickEventArgs e)
        {
            AddCommentButtonItemClick?.Invoke(this, e);
        }
        
        private void BbiNewLabel_ItemClick(object sender, ItemClickEventArgs e)
        {
            NewLabelButtonItemClick?.Invoke(this, e);
        }

        private void BbiRemoveFromAllLabels_ItemClick(object sender, ItemClickEventArgs e)
        {
            RemoveFromAllLabelsButtonItemClick?.Invoke(this, e);
        }

        /// <summary>
        /// True for any bar item except the fixed "new label" item.
        /// </summary>
        bool IsNotNewLabelBarButtonItem(IBarItem item)
        {
            return item != bbiNewLabel;
        }

        /// <summary>
        /// True for any bar item except the fixed "remove from all labels" item.
        /// </summary>
        bool IsNotRemoveAllLabelsBarButtonItem(IBarItem item)
        {
            return item != bbiRemoveFromAllLabels;
        }

        /// <summary>
        /// Appends one button per label to parent without clearing the existing items. Each
        /// button's Tag holds its label, so subItemClickEvent can read the label from the clicked
        /// item. The event handler is captured when the buttons are built, so a null handler leaves
        /// the buttons inert.
        /// </summary>
        internal static void PopulateLabelMenu(BarSubItem parent, List<Types.Mail.MailLabel> labels, ItemClickEventHandler subItemClickEvent)
        {
            var converter = new LabelImageConverter();
            foreach (var label in labels)
            {
                var item = new BarButtonItem
                {
                    Glyph = (ImageSource)converter.Convert(label, typeof(ImageSource), null, null),
                    Content = label.Name,
                    Tag = label,
                };
                item.ItemClick += (s, args) => subItemClickEvent?.Invoke(s, args);
                parent.Items.Add(item);
            }
        }

        private void BbiCopyToNewProject_ItemClick(object sender, ItemClickEventArgs e)
        {
            CopyToNewProjectButtonItemClick?.Invoke(this, e);
        }

        private void BbiCopyToProject_ItemClick(object sender, ItemClickEventArgs e)
        {
            CopyToProjectButtonItemClick?.Invoke(this, e);
        }

        /// <summary>
        /// Refuses every collapse request, so group rows always stay expanded.
        /// </summary>
        private void GcGridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            e.Allow = false;
            e.Handled = true;
        }

        /// <summary>
        /// Group rows have negative handles, so only data rows (handle 0 and up) can be selected.
        /// </summary>
        private void TvTableView_CanSelectRow(object sender, CanSelectRowEventArgs e)
        {
            e.Allow = e.RowHandle >= 0;
        }

        /// <summary>
        /// Stars every selected message at once and waits for all of the calls; ReadOnly makes it a
        /// no-op.
        /// </summary>
        private async void StarredButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ReadOnly)
            {
                return;
            }
            var tasks = new List<Task>();
            tasks.AddRange(SelectedItems.Select(x => x.SetStarredAsync(true)));
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Same as StarredButtonItem_ItemClick but clears the star.
        /// </summary>
        private async void UnstarredButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ReadOnly)
            {
                return;
            }
            var tasks = new List<Task>();
            tasks.AddRange(SelectedItems.Select(x => x.SetStarredAsync(false)));
            await Task.WhenAll(tasks);
        }
        
        /// <summary>
        /// Delete raises DeleteButtonItemClick with the KeyEventArgs as its arguments, and only
        /// when something is selected. The key isn't marked handled, so other keys and Delete both
        /// pass on to the grid.
        /// </summary>
        private void GcGridControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = (int)e.Key;
            switch (key)
            {
                case (int)Key.Delete when SelectedItems.Any():
                    DeleteButtonItemClick?.Invoke(this, e);
                    break;
            }
        }

        private void LayoutOptionControl_LayoutOptionClick(object sender, LayoutOption option)
        {
            LayoutOptionSelected?.Invoke(this, option);
        }

        /// <summary>
        /// ProjectMailIdを指定して、行選択する
        /// </summary>
        /// <returns>指定したProjectMailIdがあったか</returns>
        public bool SelectMessage(int projectMailId)
        {
            // Searches the bound MessageList, not the project item's list. ProjectMessageId is
            // compared as text, so 42 matches "42" but not "042".
            var findMessageVM = MessageList?.FirstOrDefault(m => m.ProjectMail.ProjectMessageId == projectMailId.ToString());
            if (findMessageVM == null)
            {
                return false;
            }
            GcGridControl.SelectedItem = findMessageVM;
            GcGridControl.CurrentItem = findMessageVM;

            // Scrolls to the first selected row after the selection has been set.
            var selectedRow = TvTableView.GetSelectedRows().FirstOrDefault();
            if (selectedRow != null)
            {
                TvTableView.ScrollIntoView(selectedRow.RowHandle);
            }

            return true;
        }

        private void TvTableView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWideMode();
        }

        /// <summary>
        /// Wide mode needs a width at or above the threshold. For example, with ShowOwner true and
        /// a width of 850, 850 &lt; 900 gives narrow mode; at 900 it becomes wide. SetWideMode is
        /// called only when the mode actually changes.
        /// </summary>
        private void UpdateWideMode()
        {
            var minModeWidth = ShowOwner ? MinWideModeWidthWithOwner : MinWideModeWidth;
            if (TvTableView.ActualWidth < minModeWidth)
            {
                if (isWideMode)
                {
                    SetWideMode(false);
                }
            }
            else
            {
                if (!isWideMode)
                {
                    SetWideMode(true);
                }
            }
        }

        /// <summary>
        /// Prints the first selected message only; an empty selection does nothing.
        /// </summary>
        private void BbiPrint_ItemClick(object sender, ItemClickEventArgs e)
        {
            var message = SelectedItems.FirstOrDefault();
            if (message == null)
            {
                return;
            }
            PrintHelper.PrintMessage(message);
        }

        /// <summary>
        /// Opens the first selected message in a new window owned by this control's window.
        /// </summary>
        private async void BbiOpenWindow_ItemClick(object sender, ItemClickEventArgs e)
        {
            var message = SelectedItems.FirstOrDefault();
            if (message == null)
            {
                return;
            }
            await MailWindowExtensions.OpenNewWindow(Window.GetWindow(this), message);
        }

        private void BbiCustomizeMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            MainWindow.GetCurrentWindow().ShowCustomizationForm();
        }
    }
}
