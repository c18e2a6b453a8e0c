/*
 * Shows the circulation items of a CirculationFolderVM in a DevExpress grid and passes user
 * actions on to that view model. Scrolling near the end asks the view model for the next page, and
 * a change of focused row selects that item in the view model before the focus event is raised
 * again for outside listeners. Toolbar buttons open a send window for the focused item, delete the
 * selected rows, or toggle a setting on the selected item. While the control is loaded it listens
 * for the main window's date changes, and it stops listening on unload. When the grid's items
 * source is replaced, the collection listener moves from the old list to the new one.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.Converters;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>
    /// CirculationItemListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CirculationItemListControl : UserControl
    {
        #region DependencyProperty

        /// <summary>
        /// Source for paging, selection, sending and deletion; the scroll and focus handlers return
        /// early while it is null.
        /// </summary>
        public static readonly DependencyProperty CirculationFolderVMProperty = DependencyProperty.Register(
            "CirculationFolderVM", typeof(CirculationFolderVM), typeof(CirculationItemListControl), new PropertyMetadata(default(CirculationFolderVM)));

        public CirculationFolderVM CirculationFolderVM
        {
            get => (CirculationFolderVM)GetValue(CirculationFolderVMProperty);
            set => SetValue(CirculationFolderVMProperty, value);
        }

        public static readonly DependencyProperty CirculationListProperty = DependencyProperty.Register("CirculationList", typeof(ObservableCollection<CirculationItemVM>), typeof(CirculationItemListControl),
            new PropertyMetadata(default(ObservableCollection<CirculationItemVM>)));

        public ObservableCollection<CirculationItemVM> CirculationList
        {
            get => (ObservableCollection<CirculationItemVM>)GetValue(CirculationListProperty);
            set => SetValue(CirculationListProperty, value);
        }

        /// <summary>
        /// Upper bound for paging: it is compared with the view model's loaded count, so loading
        /// stops once every item is present.
        /// </summary>
        public static readonly DependencyProperty TotalCirculationCountProperty = DependencyProperty.Register(
            "TotalCirculationCount", typeof(int), typeof(CirculationItemListControl), new PropertyMetadata(default(int)));

        public int TotalCirculationCount
        {
            get => (int)GetValue(TotalCirculationCountProperty);
            set => SetValue(TotalCirculationCountProperty, value);
        }

        #endregion

        #region 이벤트

        /// <summary>
        /// 포커스된 행이 변경되면 발생하는 이벤트
        /// </summary>
        public event EventHandler<FocusedRowHandleChangedEventArgs> FocusedRowChanged;

        #endregion

        public CirculationItemListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registration is skipped in the designer, where there is no running main window to call
        /// back into.
        /// </summary>
        private void UcControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (GcGridControl != null)
                GcGridControl.UpdateLayout();

            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                App.MainWindowInstance?.AddDateTimeChanged(CirculationItemListControl_DateChanged);
            }

        }

        /// <summary>
        /// Re-runs the grid layout when the main window reports a date change, and does nothing
        /// until the grid exists.
        /// </summary>
        private void CirculationItemListControl_DateChanged()
        {
            if (GcGridControl == null) return;

            GcGridControl.UpdateLayout();
        }

        /// <summary>
        /// Removing the callback keeps the main window from calling into, and holding on to, a
        /// control that is no longer shown.
        /// </summary>
        private void UcControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                var mainWindow = App.MainWindowInstance;//메인 윈도우 객체 가져오기

                if (mainWindow != null)
                    mainWindow.RemoveDateTimeChanged(CirculationItemListControl_DateChanged);//메인 윈도우의 DatetimeChanged 에서 DateTimeChanged 메소드를 해제 한다.
            }
        }

        #region 그룹 행을 접을 수 없게 설정 (누르기만 해도 확장됨)

        /// <summary>
        /// Cancelling every collapse keeps group rows open; clicking a group can only expand it.
        /// </summary>
        private void GcGridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            e.Allow = false;
            e.Handled = true;
        }

        #endregion

        #region 그리드 가로줄 밀림에 대한 처리 이벤트

        /// <summary>
        /// Margin passed to GetLoadOffset along with the loaded count and the total; a non-null
        /// result is the offset from which the next page is loaded.
        /// </summary>
        private const int ScrollLoadMargin = 100;

        private async void TvTableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (CirculationFolderVM == null)
                return;

            // The count comes from the view model's list, not from this control's CirculationList
            // property.
            int? loadOffset = e.GetLoadOffset(ScrollLoadMargin, CirculationFolderVM.CirculationList.Count, TotalCirculationCount);
            if (loadOffset.HasValue)
            {
                await CirculationFolderVM.LoadMore(loadOffset.Value);
            }
        }

        #endregion

        #region 포커스된 행 변경

        private async void TvTableView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            // The reference check skips SelectCirculation when the focused row is already the view
            // model's selection, so no second select runs; the event below is still raised either
            // way.
            if (CirculationFolderVM != null && e.RowData.Row != (object)CirculationFolderVM.SelectedCirculation)
            {
                await CirculationFolderVM.SelectCirculation(e.RowData.Row as CirculationItemVM);
            }

            FocusedRowChanged?.Invoke(sender, e);
        }

        #endregion

        #region 새로 만들기 


        private async void NewCirculationButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            await ShowSendAsCirculation(false);
        }

        private async void ResendCirculationButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            await ShowSendAsCirculation(true);
        }

        private async Task ShowSendAsCirculation(bool resending)
        {
            // Nothing happens when no row is focused.
            CirculationItemVM? item = GcGridControl.GetFocusedRow() as CirculationItemVM;
            if (item != null)
            {
                Window? window = Window.GetWindow(this);
                // Without a mail account to send from, the user is told so and no window opens.
                if (!await Mail.MailUtil.CanSendMailwithSyncDelete(window!))
                    return;
                // The message is fetched first so that its From address can pick the default
                // sending account.
                var circulationInfo = await item.GetCirculationMessageAsync();
                List<MailAccountVM> accounts = MailAccountHelper.GetAccounts(window!);
                MailAccountVM? from = MailAccountHelper.GetDefaultAccount(window!, circulationInfo.From);
                // The folder id may be null, and the resending flag is passed unchanged to choose
                // between a new send and a resend.
                MailSendWindow sendWindow = await MailSendWindow.LoadAsCirculation(accounts, from, window!, circulationInfo, CirculationFolderVM.Folder?.id, resending);
                sendWindow.Show();
            }
        }

        #endregion

        #region 발송함 삭제

        private async void DeleteButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // All selected rows are taken, not only the focused one; ToList below fixes the set
            // that is deleted after confirmation.
            IEnumerable<CirculationItemVM> list = GcGridControl.SelectedItems.Cast<CirculationItemVM>();

            if (list is null || !this.ShowConfirm(ResText.DeleteCirculationConfirm))
                return;

            await CirculationFolderVM!.Delete(list.ToList());//실제 우편물 삭제                                
        }

        //-------------리스트 제어하기-----------

        private void CirculationList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs only while some row is selected; the first newly added item then becomes both
            // selected and current. For example, one arrival moves the selection onto it.
            if (GcGridControl.SelectedItem == null)
                return;

            IList? newList = e.NewItems;
            if (newList != null && newList.Count > 0)
            {
                if (newList[0] is CirculationItemVM item)
                {
                    GcGridControl.SelectedItem = item;
                    GcGridControl.CurrentItem = item;
                }
            }
        }

        #endregion

        #region GridControl -> TableView  ItemSourceChanged

        private void GcGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            // Unsubscribing here stops a replaced list from still moving the selection after the
            // swap.
            var oldCirculationLists = e.OldItemsSource as ObservableCollection<CirculationItemVM>;
            if (oldCirculationLists != null)
            {
                oldCirculationLists.CollectionChanged -= CirculationList_CollectionChanged;
            }

            var newCirculationLists = e.NewItemsSource as ObservableCollection<CirculationItemVM>;
            if (newCirculationLists != null)
            {
                newCirculationLists.CollectionChanged += CirculationList_CollectionChanged;
            }
            // Brings the view's focused row back in line with the rebound data.
            TvTableView.SyncFocusAfterUpdateBinding();
        }

        #endregion


        #region 선택 가능여부 canSelectRow  

        private void TvTableView_CanSelectRow(object sender, CanSelectRowEventArgs e)
        {
            // Only non-negative row handles, meaning data rows, can be selected, so group rows are
            // never selected.
            e.Allow = e.RowHandle >= 0;
        }

        #endregion

        #region 자동 수신 사용하기/사용안하기 

        private async void BbiChangeAutoReceiveThreadMail_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Acts on the single selected item and does nothing without a selection.
            CirculationItemVM? item = GcGridControl.SelectedItem as CirculationItemVM;
            if (item == null)
                return;

            await item.ModifyCirculationNoticeCHAsync();
        }
        #endregion       
    }
}
