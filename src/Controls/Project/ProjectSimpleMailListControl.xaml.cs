/*
 * A WPF user control that wraps a DevExpress grid (gcGridControl with its table view TvTableView)
 * listing ProjectMessageVM mails. Dependency properties hold the message collection, the total
 * count, a fetching flag and display switches so a host can set or bind them. Grid events (row
 * double-click, scrolling, the remove bar button) are raised again as the control's own events,
 * with the mail view model or scroll data as payload. Selection is read and written through the
 * grid, and the subject tooltip loads a mail's body the first time the tooltip opens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectSimpleMailListControl xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectSimpleMailListControl : UserControl
    {
        #region Field

        /// <summary>
        /// Defaults to null, so the control holds no messages until a collection is set or bound.
        /// </summary>
        public static readonly DependencyProperty MessageListProperty = DependencyProperty.Register(
            nameof(MessageList), typeof(ObservableCollection<ProjectMessageVM>), typeof(ProjectSimpleMailListControl), new PropertyMetadata(default(ObservableCollection<ProjectMessageVM>)));

        public static readonly DependencyProperty TotalMessageCountProperty = DependencyProperty.Register(
            nameof(TotalMessageCount), typeof(int), typeof(ProjectSimpleMailListControl), new PropertyMetadata(default(int)));

        public static readonly DependencyProperty IsFetchingProperty = DependencyProperty.Register(
            nameof(IsFetching), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// This flag and the next two default to true, so a host turns these features off by
        /// setting them to false; the remaining flags default to false.
        /// </summary>
        public static readonly DependencyProperty ShowTotalSummaryProperty = DependencyProperty.Register(
            nameof(ShowTotalSummary), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(
            nameof(ShowBorder), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.Register(
            nameof(AllowDrag), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(true));

        public static readonly DependencyProperty CheckSelectionModeProperty = DependencyProperty.Register(
            nameof(CheckSelectionMode), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty AllowRemoveBarButtonProperty = DependencyProperty.Register(
            nameof(AllowRemoveBarButton), typeof(bool), typeof(ProjectSimpleMailListControl), new PropertyMetadata(default(bool)));

        #endregion

        #region Property
        public ObservableCollection<ProjectMessageVM> MessageList
        {
            get { return (ObservableCollection<ProjectMessageVM>)GetValue(MessageListProperty); }
            set { SetValue(MessageListProperty, value); }
        }

        public int TotalMessageCount
        {
            get { return (int)GetValue(TotalMessageCountProperty); }
            set { SetValue(TotalMessageCountProperty, value); }
        }

        public bool IsFetching
        {
            get { return (bool)GetValue(IsFetchingProperty); }
            set { SetValue(IsFetchingProperty, value); }
        }

        public bool ShowTotalSummary
        {
            get { return (bool)GetValue(ShowTotalSummaryProperty); }
            set { SetValue(ShowTotalSummaryProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public bool AllowDrag
        {
            get { return (bool)GetValue(AllowDragProperty); }
            set { SetValue(AllowDragProperty, value); }
        }

        public bool CheckSelectionMode
        {
            get { return (bool)GetValue(CheckSelectionModeProperty); }
            set { SetValue(CheckSelectionModeProperty, value); }
        }

        public bool AllowRemoveBarButton
        {
            get { return (bool)GetValue(AllowRemoveBarButtonProperty); }
            set { SetValue(AllowRemoveBarButtonProperty, value); }
        }

        #endregion

        #region Event

        /// <summary>
        /// Handlers receive the row's view model; the double-click payload can be null when the row
        /// under the pointer is not a ProjectMessageVM.
        /// </summary>
        public event EventHandler<ProjectMessageVM>? MailItemDoubleClick;
        public event EventHandler<ProjectMessageVM>? RemoveBarButtonClick;

        public event EventHandler<ScrollChangedEventArgs>? ScrollChanged;

        #endregion

        public ProjectSimpleMailListControl()
        {
            InitializeComponent();
        }

        #region Event Handler

        /// <summary>
        /// Resolves the clicked row from the hit-test row handle rather than from the focused row,
        /// so the payload is the row that was actually double-clicked.
        /// </summary>
        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // With no subscribers, the row lookup is skipped entirely.
            if (MailItemDoubleClick == null) return;
            MailItemDoubleClick(this, e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as ProjectMessageVM);
        }

        /// <summary>
        /// 선택된 메시지 리스트를 반환
        /// </summary>
        public IEnumerable<ProjectMessageVM> GetSelectedItems()
        {
            // Cast is lazy and throws InvalidCastException during enumeration if a selected item
            // is not a ProjectMessageVM; a null SelectedItems yields an empty sequence instead.
            return gcGridControl.SelectedItems?.Cast<ProjectMessageVM>() ?? Enumerable.Empty<ProjectMessageVM>();
        }

        /// <summary>
        /// 선택된 목록 지정
        /// </summary>
        /// <param name="selectedItems"></param>
        public void SetSelectedItems(ObservableCollection<ProjectMessageVM> selectedItems)
        {
            gcGridControl.SelectedItems = selectedItems;
        }

        private void TvTableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Re-raised with this control as sender, so subscribers see the control and not the
            // inner table view.
            ScrollChanged?.Invoke(this, e);
        }

        private void RemoveButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Only the grid's single SelectedItem is reported, even when several rows are
            // selected, and nothing is raised when no mail is selected. Removing the mail is left
            // to the subscribers.
            if (gcGridControl.SelectedItem is not ProjectMessageVM mail) return;

            RemoveBarButtonClick?.Invoke(this, mail);
        }

        private void GcGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            // Runs when the items source is replaced, refitting column widths to the new rows.
            TvTableView.BestFitColumns();
        }

        private async void SubjectRow_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tooltip belongs to a DockPanel inside a grid cell. The mail is reached through
            // the cell data's Row, and any other sender or data shape leaves the tooltip
            // unchanged.
            if (sender is not DockPanel dockPanel
                || dockPanel.DataContext is not EditGridCellData data
                || data.Row is not ProjectMessageVM mail)
            {
                return;
            }

            // The body is loaded only once per mail. Later hovers reuse the cached MailBody and
            // skip the fetch.
            if (mail.MailBody == null)
            {
                // The handler is async void, so it returns to the UI at this await and sets the
                // tooltip only after loading completes.
                await mail.LoadMailBody(false);
            }

            // Assigning the subject (read decoded) replaces the empty placeholder tooltip, so later
            // hovers over this cell show it without reading the mail again.
            dockPanel.ToolTip = mail.MailBody.Subject ?? string.Empty;
        }

        #endregion
    }
}
