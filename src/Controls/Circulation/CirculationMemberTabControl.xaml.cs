/*
 * Shows a circulation's members in a DevExpress grid bound to CirculationItemVM and passes grid
 * selection changes back to that view model. Drag and drop reorders members: drags of approved or
 * unsaved members are cancelled, and a drop turns the target row handle into an insert index for
 * SetMemberOrderNoAsync. When the items source is an ObservableCollection of members, the control
 * listens to it so that a newly added member is selected while nothing else is. A collapse image
 * raises CollapseButtonClick for the host to handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using LanvaNo.ViewModel.Circulation;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>
    /// 회람 조직도에 회람 구성원 정보를 표시하는 UserControl
    /// </summary>
    public partial class CirculationMemberTabControl
    {
        #region Event

        /// <summary>
        /// Raised from DXImage_PreviewMouseDown with this control as sender and the mouse event
        /// args.
        /// </summary>
        public event EventHandler? CollapseButtonClick;

        #endregion

        #region DependencyProperty

        /// <summary>
        /// the dependency property for the singleton view model object to circulation data
        /// </summary>
        public static readonly DependencyProperty CirculationVMProperty =
            DependencyProperty.Register(nameof(CirculationVM),
                typeof(CirculationItemVM), typeof(CirculationMemberTabControl),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ShowCollapseButtonProperty =
            DependencyProperty.Register(nameof(ShowCollapseButton), typeof(bool), typeof(CirculationMemberTabControl), new PropertyMetadata(false));

        #endregion

        #region Property

        /// <summary>
        /// the singleton view model object to circulation data
        /// </summary>
        public CirculationItemVM CirculationVM
        {
            get => (CirculationItemVM)GetValue(CirculationVMProperty);
            set => SetValue(CirculationVMProperty, value);
        }

        public bool ShowCollapseButton
        {
            get => (bool)GetValue(ShowCollapseButtonProperty);
            set => SetValue(ShowCollapseButtonProperty, value);
        }

        #endregion

        public CirculationMemberTabControl()
        {
            InitializeComponent();
        }

        #region GridControl Event Handler

        /// <summary>
        /// Calls the view model only when the new row differs from its SelectedMemberItem, which
        /// avoids a second call when the view model already holds that member; a row that is not a
        /// CirculationMemberVM is passed as null.
        /// </summary>
        private async void GcGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (CirculationVM is not null)
            {
                if (CirculationVM.SelectedMemberItem != e.NewItem)
                {
                    await CirculationVM.SetCurrentCirculationMemberAsync(e.NewItem as CirculationMemberVM);
                }
            }
        }

        #endregion

        #region Public Method

        /// <summary>Selects the member with that address; an empty address clears the selection, so all members show.</summary>
        public string SellectedCirculationMemberVM
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                    gcGridControl.SelectedItem = null;
                else
                    SelectCirculationMember(value);
            }
        }

        /// <summary>
        /// Matches UserMail with case-sensitive string equality; when no member matches, the
        /// current selection is left as it is. CirculationVM must be set before this is called.
        /// </summary>
        public void SelectCirculationMember(string email)
        {
            var circulationMember = CirculationVM.Members.FirstOrDefault(x => x.UserMail.Equals(email));
            if (circulationMember is not null)
            {
                gcGridControl.SelectedItem = circulationMember;
            }
        }

        #endregion

        #region DragManager

        private void CmddmMember_StartDrag(object sender, GridStartDragEventArgs e)
        {
            if (e.Row is CirculationMemberVM circulationMember)
            {
                // 승인 상태의 회람자는 Drag & Drop 이 불가능하도록 변경
                if (circulationMember.IsApproved || circulationMember.IsSaved is false)
                {
                    e.Cancel = true;
                }
            }
        }

        private async void CmddmMember_Drop(object sender, GridDropEventArgs e)
        {
            // Marked handled before any check, so even an ignored drop does not get the grid's
            // default handling; the reorder is left to SetMemberOrderNoAsync.
            e.Handled = true;

            // Only the first dragged row is moved, even if several are dragged.
            if (e.TargetRow is not CirculationMemberVM || e.DraggedRows.Count <= 0)
            {
                return;
            }

            // 실제 이동되는 멤버 데이터를 불러옵니다.
            var circulationMember = e.DraggedRows[0] as CirculationMemberVM;
            if (circulationMember is null)
            {
                return;
            }

            var memberIndex = CirculationVM.Members.IndexOf(circulationMember);

            //드랍된 대상의 순서에 따라서 회람자가 삽입될 위치를 정확하게 지정합니다.
            await CirculationVM.SetMemberOrderNoAsync(memberIndex, ResolveInsertIndex(memberIndex));

            // Treats TargetRowHandle as a position in Members and allows for the source row
            // leaving the list. Example: moving index 1 after row 3 gives 3, and moving index 4
            // after row 2 gives 3; moving index 1 before row 3 gives 2, and moving index 5 before
            // row 3 gives 3.
            int ResolveInsertIndex(int fromIndex)
            {
                if (e.DropTargetType == DropTargetType.InsertRowsAfter)
                {
                    return fromIndex < e.TargetRowHandle ? e.TargetRowHandle : e.TargetRowHandle + 1;
                }

                return fromIndex < e.TargetRowHandle ? e.TargetRowHandle - 1 : e.TargetRowHandle;
            }
        }

        #endregion

        #region ItemsSource Event

        /// <summary>
        /// Unsubscribes from the old collection so that replaced lists stop changing the selection;
        /// sources of any other type are not observed.
        /// </summary>
        private void GcGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            if (e.OldItemsSource is ObservableCollection<CirculationMemberVM> oldResource)
            {
                oldResource.CollectionChanged -= MemberList_CollectionChanged;
            }

            if (e.NewItemsSource is ObservableCollection<CirculationMemberVM> newResource)
            {
                newResource.CollectionChanged += MemberList_CollectionChanged;
            }
        }

        /// <summary>
        /// 초심자 회람 회차가 적용 된 뒤 조회 버튼을 누르면 바로 회람자에 추가된 초심자가 노출되지 않는 현상이 있습니다.
        /// 초심자가 Add 될 때 바로 조직도에 추가한 조직원 정보가 바로 노출될 수 있도록 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MemberList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only acts while nothing is selected. Any change that carries new items, such as Add
            // or Replace, makes the first new item the selection.
            if (gcGridControl.SelectedItem is null)
            {
                //Add와 관련이 없는 이벤트 발생시 무시

                if (e.NewItems is null)
                {
                    return;
                }

                if (e.NewItems.Count <= 0)
                {
                    return;
                }

                if (e.NewItems[0] is not CirculationMemberVM)
                {
                    return;
                }

                gcGridControl.SelectedItem = e.NewItems[0] as CirculationMemberVM;
                // Sets CurrentItem as well as SelectedItem so that the focused row and the
                // selection point to the same member.
                gcGridControl.CurrentItem = e.NewItems[0] as CirculationMemberVM;
            }
        }

        #endregion

        private void DXImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscribers the click is left unhandled, so other handlers still receive it.
            if (CollapseButtonClick is null)
            {
                return;
            }

            CollapseButtonClick(this, e);
            e.Handled = true;
        }

        public void RefreshData()
        {
            gcGridControl.RefreshData();
        }
    }
}
