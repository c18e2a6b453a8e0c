using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvaNo.ViewModel.Circulation;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Grid;
using LanvaNo.Types;
using LanvaNo.Types.Circulation;
using LanvaNo.Windows.Mail;
using DevExpress.Xpf.Grid.DragDrop;
using LanvaNo.ViewModel.Mail;
using Jaldevo.App.Tools;
using TreeListView = DevExpress.Xpf.Grid.TreeListView;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>
    /// CirculationTreeControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CirculationTreeControl : UserControl
    {
        #region 우리코드 메서드
        CirculationVM ViewModel { get => (CirculationVM)this.DataContext; }


        public event Action FocusedRowChanging;
        public event Action FocusedRowChanged;
        public event Action FocusedRowClick;

        public CirculationTreeControl()
        {
            InitializeComponent();
            
        }
        
        private void TreeListView_ShowingEditor(object sender, TreeListShowingEditorEventArgs e)
        {
            //폴더를 선택하여 이름변경 중일 수도 있는 경우.
            var focusedCirculationFolder = e.Node.Content as CirculationFolderVM;
            if (focusedCirculationFolder != null) //대상이 폴더일 때
            {
                //폴더 이름 변경 중임.
                treeListView.EnableSelectedRowAppearance = true;
                return;
            }
            //선택하여 이름을 수정하려는 대상이 폴더가 아님.
            treeListView.AllowEditing = false;
            e.Cancel = true;
            e.Handled = true;
        }

        private async void TreeListView_HiddenEditor(object sender, TreeListEditorEventArgs e)
        {
            // Editing is switched off again after every edit. Renaming is only possible through
            // the rename menu item, which turns AllowEditing on just before ShowEditor.
            treeListView.EnableSelectedRowAppearance = false;
            treeListView.AllowEditing = false;

            //폴더를 선택하여 이름변경 중이었던 경우.
            var focusedCirculationFolder = e.Node?.Content as CirculationFolderVM;
            if (focusedCirculationFolder == null) return;

            var inputName = focusedCirculationFolder.Title;
            var originalName = focusedCirculationFolder.Folder.name;

            //기존 이름과 변경할 이름이 같은 경우: 서버 동기화 무시 (개체 조회 등으로 속도 저하 요인 방지)
            if (string.Equals(originalName, inputName)) return;

            //입력 값이 유효하지 않은 경우: 변경 내용 무시
            if (string.IsNullOrEmpty(inputName))
            {
                focusedCirculationFolder.Title = originalName; //트리에 표시되는 폴더 이름 재설정
                return;
            }

            // Clears the current item while the server rename runs, then restores it in finally.
            // Focus returns to the renamed folder whether the request succeeds or throws.
            treeListControl.CurrentItem = null;

            //서버에 요청
            try
            {
                await focusedCirculationFolder.ChangeFolderName(inputName);
            }
            catch (Exception ex)
            {
                // On failure only the displayed Title is rolled back to Folder.name. The exception
                // is logged, not shown to the user.
                Logger.Instance.LogException(ex);
                focusedCirculationFolder.Title = originalName; //트리에 표시되는 폴더 이름 재설정
            }
            finally
            {
                treeListControl.CurrentItem = focusedCirculationFolder;
            }
        }

        private async void TreeListView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            object treeNodeVM = e.RowData.Row;

            if (treeNodeVM != null)
            {
                // FocusedRowChanging is raised before the CurrentItem check, so it can fire for a
                // row change that later returns early without FocusedRowChanged.
                var callEventAction = FocusedRowChanging;
                if (callEventAction != null)
                    callEventAction();
            }

            // Acts only when the tree's current item already matches the new focused row. A handle
            // change that hasn't reached CurrentItem is skipped, so the view model is not updated
            // for a row the tree no longer points at.
            if (treeListControl.CurrentItem != treeNodeVM) return;

            this.ViewModel.ClearSelectedItems();

            //트리 선택된 VM정보가 동일하다면 진행 안함
            if (treeNodeVM == this.ViewModel.FocusedFolderVM) return;

            //FocusedFolderVM 변경
            await this.ViewModel.SetFocusedFolderVM(treeNodeVM as CirculationFolderVM);

            // The await above can let the user move to another row. FocusedRowChanged is raised
            // only if this row is still current, so listeners never hear about a stale focus.
            if (treeNodeVM != null && treeListControl.CurrentItem == treeNodeVM)
            {
                var changedEventAction = FocusedRowChanged;
                if (changedEventAction != null)
                    changedEventAction();
            }
        }
        #endregion

        #region 트리 드래그앤드랍 이벤트

        private void TreeListDragDropManager_StartDrag(object sender, TreeListStartDragEventArgs e)
        {
            //드래그 대상 노드의 VM
            CirculationFolderVM draggedFolderVM = e.Node.Content as CirculationFolderVM;

            //비활성 폴더 또는 기본 폴더는 드래그 불가
            if (draggedFolderVM == null || draggedFolderVM.IsInactive || draggedFolderVM.IsBaseFolder)
            {
                e.AllowDrag = false;
                return;
            }

            // Inactive folders and base folders can never be dragged; every other folder drag is
            // labelled with this text.
            treeListDragDropManager.DraggingText = "CirculationFolder";
        }


        private void TreeListDragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            bool isAccept = false; //드랍 수락여부

            //대상으로 하려는 노드에 대한 정보
            //드래그 중에는 포커스를 이동 시킬 수 없으므로 타겟에 대한 정보는 e.TargetNode를 사용
            TreeListNode droppingNodeInfo = e.TargetNode;
            CirculationFolderVM droppingFolderVM = droppingNodeInfo != null ? droppingNodeInfo.Content as CirculationFolderVM : null;

            if (droppingFolderVM != null && e.DraggedRows.Count > 0)
            {
                // Only the first dragged row decides the kind of drag. A TreeListNode means a
                // folder drag, and a CirculationItemVM means a document drag from another grid.
                TreeListNode draggedNode = e.DraggedRows[0] as TreeListNode;
                if (draggedNode != null) //폴더에 대해서
                {
                    CirculationFolderVM draggedFolderVM = draggedNode.Content as CirculationFolderVM;
                    if (draggedFolderVM != null)
                    {
                        //기본 폴더가 아닌 폴더 안쪽으로만, 자기 자신/현재 상위 폴더/하위 폴더로는 이동 불가
                        isAccept = !droppingFolderVM.IsBaseFolder
                            && e.DropTargetType == DropTargetType.InsertRowsIntoNode
                            && draggedFolderVM != droppingFolderVM
                            && draggedFolderVM.ParentFolderVM != droppingFolderVM
                            && !droppingFolderVM.IsDescendantOf(draggedFolderVM);
                    }
                }
                else if (e.DraggedRows[0] is CirculationItemVM) //결재/공람/임시작성 항목에 대해서
                {
                    //드랍 대상 폴더가 현재 선택된 폴더가 아니어야 함
                    bool isFocusedFolder = this.ViewModel.FocusedFolderVM == droppingFolderVM;
                    // Documents can't be dropped on the folder whose contents are currently shown,
                    // since that folder already holds them.
                    isAccept = !droppingFolderVM.IsBaseFolder
                        && !isFocusedFolder
                        && e.DropTargetType == DropTargetType.InsertRowsIntoNode;
                }
            }

            //드래그 중 드래그 대상에 대한 드롭 오버 수락 여부 전달
            e.AllowDrop = isAccept;

            // Marks the event handled so the behavior's default accept rules don't override
            // AllowDrop.
            e.Handled = true;
        }

        private async void TreeListDragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            // Set before any await so the behavior doesn't apply its own row move. The view models
            // perform the actual move.
            e.Handled = true;
            try
            {
                //드랍 대상
                var targetCirculationFolderVM = e.TargetNode?.Content as CirculationFolderVM;
                if (targetCirculationFolderVM == null || e.DraggedRows.Count <= 0) return;

                //선택중인 항목 중 첫 번째 항목이 '폴더' 임
                if (e.DraggedRows[0] is TreeListNode sourceNode)
                {
                    if (sourceNode.Content is CirculationFolderVM sourceCirculationFolderVM)
                    {
                        await sourceCirculationFolderVM.MoveTo(targetCirculationFolderVM);
                    }
                }
                //선택중인 항목 중 첫 번째 항목이 '결재/공람/임시작성' 항목임
                else if (e.DraggedRows[0] is CirculationItemVM)
                {
                    // Assumes every dragged row is a CirculationItemVM, as the first one is. A
                    // mixed selection would throw here, and the catch below would log it.
                    List<CirculationItemVM> itemList = e.DraggedRows.Cast<CirculationItemVM>().ToList();

                    await LoadingHelper.RunAsync(this, async delegate
                    {
                        await this.ViewModel.MoveCirculationItems(targetCirculationFolderVM, itemList);
                    }, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogException(ex);
            }
        }

        private void TreeListDragDropManager_CustomDraggingInfo(object sender, CustomDraggingInfoEventArgs e)
        {
            //드래그 중에는 포커스를 이동 시킬 수 없으므로 타겟에 대한 정보는 이벤트 인자를 사용
            CirculationFolderVM droppingFolderVM = e.TargetRow as CirculationFolderVM;

            //대상으로 하는 폴더의 이름을 출력
            if (droppingFolderVM != null)
            {
                e.CustomObject = droppingFolderVM.Title;
                // Marks the dragged info as external so the target folder's title is shown as the
                // drag hint instead of the default row info.
                e.IsExternal = true;
            }
        }
        #endregion

        #region 우측 버튼 클릭
        async void NewFolderButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Pending edits are committed before a new folder or message is created from the
            // focused folder.
            this.ViewModel.CommitPendingChanges();

            CirculationFolderVM selectedFolder = treeListView.FocusedNode?.Content as CirculationFolderVM;

            //선택된 목록 없음
            if (selectedFolder == null) return;

            //이름 입력창 뷰표시
            string folderName = InputBox.Show("새 폴더 이름", Window.GetWindow(this));
            if (string.IsNullOrEmpty(folderName)) return;

            CirculationFolderVM newFolder = await selectedFolder.CreateChildFolder(folderName);
            // Focuses the new folder, which runs the focus-change handler and loads it as the
            // focused folder.
            treeListControl.CurrentItem = newFolder;
        }
        void RenameFolderButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            TreeListNode node = treeListView.FocusedNode;
            if (node == null || !(node.Content is CirculationFolderVM))
            {
                return;
            }
            treeListView.AllowEditing = true;
            treeListView.ShowEditor(true);
        }
        async void DeleteFolderButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            CirculationFolderVM selectedFolder = treeListView.FocusedNode?.Content as CirculationFolderVM;

            //선택된 목록 없음
            if (selectedFolder == null) return;
            // The base folder has no parent to be deleted from, so it stays (as it is not dragged).
            if (selectedFolder.IsBaseFolder) return;
            //삭제 확인
            if (!MessageHelper.Confirm(this, Strings.RS_disableDelete)) return;

            // Deletion is carried out by the parent folder view model.
            await selectedFolder.ParentFolderVM.DeleteFolder(selectedFolder);
        }
        async void NewCirculationButton_ItemClick(object sender, ItemClickEventArgs e) => await NewCirculation(this);

        /// <summary>Opens the compose window for a new circulation in the focused folder, owned by the source's window.</summary>
        public async System.Threading.Tasks.Task NewCirculation(FrameworkElement source)
        {
            this.ViewModel.CommitPendingChanges();

            CirculationFolderVM circulationFolder = treeListView.FocusedNode?.Content as CirculationFolderVM;
            if (circulationFolder == null) return;

            Window ownerWindow = Window.GetWindow(source);
            // Without a mail account to send from, the user is told so and no window opens.
            if (!await Mail.MailUtil.CanSendMailwithSyncDelete(ownerWindow)) return;
            List<MailAccountVM> accountList = MailAccountHelper.GetAccounts(ownerWindow);
            MailAccountVM account = MailAccountHelper.GetDefaultAccount(ownerWindow, null);
            CirculationFolder folder = circulationFolder.Folder;
            // A folder with no Folder object opens the mail window with a null folder id.
            int? folderId = folder == null ? (int?)null : folder.id;

            MailSendWindow mailSendWindow = await MailSendWindow.OpenAsync(accountList, account, ownerWindow, folderId, null, null);
            mailSendWindow.Show();
        }
        #endregion
        /// <summary>
        /// 포커스된 트리 행을 선택하지 않도록 한다.
        /// </summary>
        public void ClearFocusedRow()
        {
            // Clears selection only, so the focused node and the view model's FocusedFolderVM are
            // left unchanged.
            treeListControl.SelectedItem = null;
        }


        //이미 포커스된 행을 다시 클릭한 경우 알림
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var d = e.OriginalSource as DependencyObject;
            // Only clicks inside a cell editor count. Clicks elsewhere in the control are ignored.
            LightweightCellEditor d2 = d == null ? null : LayoutHelper.FindParentObject<LightweightCellEditor>(d);
            if (d2 == null)
            {
                return;
            }
            int rowHandle = d2.RowData.RowHandle.Value;
            // Clicking the row that is already current changes no focus, so FocusedRowClick is the
            // only signal for a repeated click.
            if (treeListControl.GetRow(rowHandle) == treeListControl.CurrentItem)
            {
                var callback = FocusedRowClick;
                if (callback == null) return;
                callback();
            }
        }

        public bool HasAnyFocusedItem()
        {
            return treeListView.FocusedNode != null;
        }

        //로딩 실패시 다시 재시도
        private async void CirculationLoadingErrorButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedCirculationFolderVM = treeListView.FocusedNode?.Content as CirculationFolderVM;
            if (selectedCirculationFolderVM == null) return;

            // A retry runs only when the focused folder's node actually failed to load or timed
            // out. Any other status makes the button do nothing.
            if (!selectedCirculationFolderVM.Node.Status.HasFlag(NodeStatus.LoadFailed) && !selectedCirculationFolderVM.Node.Status.HasFlag(NodeStatus.Timeout)) return;

            await CirculationCommandRunner.RunAsync(this, CirculationCommandKind.Reload, Strings.LS_cirData);
        }
    }
}
