/*
 * A WPF user control that shows mail message view models in a DevExpress grid with a table view.
 * Its dependency properties give bindable slots for the message list, total count, fetch state and
 * display flags. Grid events are re-raised as the control's own events with the control as sender:
 * a row double-click resolves the clicked row to its message, scroll changes pass through
 * unchanged, and the remove bar button reports the focused message. Selection is read and replaced
 * directly on the grid, and columns are best-fitted whenever the grid's items source changes.
 */
#pragma warning disable CS1591

namespace LanvaNo.Controls.Mail {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Grid;
    using LanvaNo.ViewModel.Mail;
    using System.Windows.Markup;

    /// <summary>
    /// MailSimpleItemListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailSimpleItemListControl : UserControl {
        #region [Property]

        /// <summary>
        /// Stored as a dependency property so it can be bound; no change callback is registered, so
        /// setting it does not itself touch the grid in this code.
        /// </summary>
        public ObservableCollection<MailMessageVM> MessageList {
            get { return (ObservableCollection<MailMessageVM>)GetValue(MessageListProperty); }
            set { SetValue(MessageListProperty, value); }
        }
        public static readonly DependencyProperty MessageListProperty =
            DependencyProperty.Register("MessageList", typeof(ObservableCollection<MailMessageVM>), typeof(MailSimpleItemListControl));


        /// <summary>
        /// With no metadata given, the default is 0.
        /// </summary>
        public int TotalMessageCount {
            get { return (int)GetValue(TotalMessageCountProperty); }
            set { SetValue(TotalMessageCountProperty, value); }
        }
        public static readonly DependencyProperty TotalMessageCountProperty =
            DependencyProperty.Register("TotalMessageCount", typeof(int), typeof(MailSimpleItemListControl));


        /// <summary>
        /// Defaults to false, as does IsFetching below.
        /// </summary>
        public bool IsTotalCountLimitOver {
            get { return (bool)GetValue(IsTotalCountLimitOverProperty); }
            set { SetValue(IsTotalCountLimitOverProperty, value); }
        }
        public static readonly DependencyProperty IsTotalCountLimitOverProperty =
            DependencyProperty.Register("IsTotalCountLimitOver", typeof(bool), typeof(MailSimpleItemListControl));


        public bool IsFetching {
            get { return (bool)GetValue(IsFetchingProperty); }
            set { SetValue(IsFetchingProperty, value); }
        }
        public static readonly DependencyProperty IsFetchingProperty =
            DependencyProperty.Register("IsFetching", typeof(bool), typeof(MailSimpleItemListControl));


        public bool ShowBorder {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }
        /// <summary>
        /// PropertyMetadata(true) makes the border shown by default; AllowDrag below likewise
        /// defaults to true.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(MailSimpleItemListControl), new PropertyMetadata(true));


        public bool AllowDrag {
            get { return (bool)GetValue(AllowDragProperty); }
            set { SetValue(AllowDragProperty, value); }
        }
        public static readonly DependencyProperty AllowDragProperty =
            DependencyProperty.Register("AllowDrag", typeof(bool), typeof(MailSimpleItemListControl), new PropertyMetadata(true));


        /// <summary>
        /// Defaults to false, like AllowRemoveBarButton.
        /// </summary>
        public bool CheckSelectionMode {
            get { return (bool)GetValue(CheckSelectionModeProperty); }
            set { SetValue(CheckSelectionModeProperty, value); }
        }
        public static readonly DependencyProperty CheckSelectionModeProperty =
            DependencyProperty.Register("CheckSelectionMode", typeof(bool), typeof(MailSimpleItemListControl));

        public bool AllowRemoveBarButton {
            get { return (bool)GetValue(AllowRemoveBarButtonProperty); }
            set { SetValue(AllowRemoveBarButtonProperty, value); }
        }
        public static readonly DependencyProperty AllowRemoveBarButtonProperty =
            DependencyProperty.Register("AllowRemoveBarButton", typeof(bool), typeof(MailSimpleItemListControl));

        #endregion

        #region [Event]

        /// <summary>
        /// Raised with the double-clicked row's message, or null when that row object is not a
        /// MailMessageVM.
        /// </summary>
        public event EventHandler<MailMessageVM> MailItemDoubleClick;

        public event EventHandler<MailMessageVM> RemoveBarButtonClick;

        public event EventHandler<ScrollChangedEventArgs> ScrollChanged;

        #endregion

        #region [Constructor]

        /// <summary>
        /// 생성자
        /// </summary>
        public MailSimpleItemListControl() {
            // Creates gcGridControl and TvTableView, which every handler and selection method
            // below relies on, so it must run first.
            InitializeComponent();
        }

        #endregion

        #region [내부 method]

        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e) {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null reference.
            EventHandler<MailMessageVM> handler = MailItemDoubleClick;
            if (handler == null)
                return;
            // The hit row handle is turned into the row object and cast with as, so subscribers
            // can receive null.
            handler(this, e.Source.Grid.GetRow(e.HitInfo.RowHandle) as MailMessageVM);
        }

        /// <summary>
        /// 선택 메일메시지 리스트 가져오기
        /// </summary>
        public IEnumerable<MailMessageVM> GetSelectedItems() => gcGridControl.SelectedItems?.Cast<MailMessageVM>() ?? new List<MailMessageVM>();

        /// <summary>
        /// 선택 메일메시지 리스트 설정
        /// </summary>
        public void SetSelectedItems(ObservableCollection<MailMessageVM> selectedItems) {
            // Replaces the grid's current selection with the given collection.
            gcGridControl.SelectedItems = selectedItems;
        }

        /// <summary>
        /// Passes the view's scroll arguments through unchanged, swapping the sender for this
        /// control.
        /// </summary>
        private void TvTableView_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            EventHandler<ScrollChangedEventArgs> handler = ScrollChanged;
            if (handler == null)
                return;
            handler(this, e);
        }

        private void RemoveButtonItem_ItemClick(object sender, ItemClickEventArgs e) {
            // Uses the focused row, not the selection, so with several rows selected only the
            // focused one is reported; with no focused MailMessageVM no event is raised.
            var focusedItem = gcGridControl.GetFocusedRow() as MailMessageVM;
            if (focusedItem is not null) {
                EventHandler<MailMessageVM> handler = RemoveBarButtonClick;
                if (handler == null)
                    return;
                handler(this, focusedItem);
            }
        }

        private void GcGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e) {
            // Resizes columns to their content each time a new source is assigned, for example
            // after a fresh list is loaded.
            TvTableView.BestFitColumns();
        }

        #endregion
    }
}
