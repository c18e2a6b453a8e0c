using DevExpress.Xpf.Editors;
using Jaldevo.App.Windows;
using LanvaNo.Dialogs;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using DevExpress.Xpf.Core.Native;
using LanvaNo.Controls.Mail;
using System.Security.Cryptography;
using LanvaNo.Controls.Project;

namespace LanvaNo.Windows.Mail.Rule
{
    /// <summary>
    /// RuleEditWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RuleEditWindow : BaseWindow
    {
        private MailRuleVM ViewModel { get { return (MailRuleVM)this.DataContext; } }

        private ProjectVM projectVM;

        private MailMessageVM sourceMessage;

        private bool hasNotSavedData;
        public MailAccountVM AccountVM => this.ViewModel.MailAccountVM;

        /// <summary>
        /// An indeterminate (null) checkbox state counts as unchecked.
        /// </summary>
        public bool IsCheckedAppliedImmediately => this.ceApplyImmediately.IsChecked ?? false;
        public bool IsCheckedMoveToFolder => this.ceFolder.IsChecked ?? false;

        public event EventHandler OnSaved;


        /// <summary>
        /// 규칙 추가/편집창 생성자
        /// </summary>
        /// <param name="projectVM">프로젝트VM</param>
        /// <param name="mailAccountVM">메일 계정VM</param>
        /// <param name="mailRuleVM">조회할 메일 규칙</param>
        /// <param name="isEditMode">편집모드 여부, true이면 편집모드, false 이면 추가모드</param>
        public RuleEditWindow(ProjectVM projectVM, MailAccountVM mailAccountVM, MailRuleVM mailRuleVM, bool isEditMode)
        {
            this.InitializeComponent();

            //기본 초기화
            this.Initialize(projectVM, mailAccountVM, mailRuleVM, isEditMode);
        }

        public RuleEditWindow(MailMessageVM mailMessageVM, List<MailAccountVM> onlineAccountVMList)
        {
            this.InitializeComponent();

            this.sourceMessage = mailMessageVM;

            // First throws if no online account has the message's account address, so callers must
            // pass a list that contains it.
            var oaVM = onlineAccountVMList.First(vm => vm.MailAccount.EmailAddress == mailMessageVM.Folder.Account.MailAccount.EmailAddress);

            //기본 초기화
            this.Initialize(MessageLauncher.ViewModelFactory.GetInstance().ProjectVM, oaVM, null, true);
        }

        /// <summary>
        /// 규칙 추가/편집창 초기화
        /// </summary>
        /// <param name="projectVM">프로젝트VM</param>
        /// <param name="mailAccountVM">메일 계정VM</param>
        /// <param name="mailRuleVM">조회할 메일 규칙</param>
        /// <param name="isEditMode">편집모드 여부, true이면 편집모드, false 이면 추가모드</param>
        private void Initialize(ProjectVM projectVM, MailAccountVM mailAccountVM, MailRuleVM mailRuleVM, bool isEditMode)
        {
            this.Title = $"메일규칙 {(isEditMode ? " 편집" : "생성")}: {mailAccountVM.MailAccount.EmailAddress}";

            this.projectVM = projectVM;
            // With a null rule, a new empty MailRule bound to this account becomes the
            // DataContext. Every later ViewModel access assumes this cast holds.
            this.DataContext = mailRuleVM ?? new MailRuleVM(mailAccountVM.PortalVM, new MailRule(), mailAccountVM);
        }

        /// <summary>
        /// 윈도우가 열린 직후에 호출하는 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            var filterList = new List<(MailFilter, bool)>();

            if (this.sourceMessage != null)
            {
                // The seeded filters are only passed to LoadExtraVMAsync here; the checkboxes are
                // not set in this class.
                filterList.Add(
                    (new MailFilter() { FilterType = MailFilterType.From, FilterText = this.sourceMessage.MailHeader.From?.Email }, false));

                filterList.Add(
                    (new MailFilter() { FilterType = MailFilterType.To, FilterText = this.sourceMessage.MailHeader.To.FirstOrDefault()?.Email ?? string.Empty }, false));

                filterList.Add(
                    (new MailFilter() { FilterType = MailFilterType.Subject, FilterText = this.sourceMessage.Subject }, false));
            }

            // This runs after the first render, so the window is already visible while the extra
            // data loads. Without a source message an empty list is passed.
            await this.ViewModel.LoadExtraVMAsync(filterList);
        }

        private void SelectLabelButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectLabel();
        }

        private bool SelectLabel()
        {
            var lmw = new LabelManagerWindow(true) { Owner = this };
            var isClosedFromDialog = lmw.ShowDialog();

            // A null DialogResult, meaning the window closed without a result, counts as cancel,
            // so the current selection stays unchanged.
            if ((isClosedFromDialog ?? false) == false) return false;

            // This assumes the label window always has a selected label when it returns true.
            this.ViewModel.SelectedMailLabel = lmw.SelectedLabelItem.Label;

            return true;
        }

        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectFolder();
        }

        private bool SelectFolder()
        {
            var mflw = new MailFolderListWindow(this.AccountVM) { Owner = this };
            var isClosedFromDialog = mflw.ShowDialog();

            if ((isClosedFromDialog ?? false) == false) return false;

            // This assumes the folder window always has a selected folder when it returns true.
            this.ViewModel.SelectedFolder = mflw.SelectedFolderVM.MailFolder;

            return true;
        }

        /// <summary>
        /// 저장 버튼을 눌렀을 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var isSaved = await this.ViewModel.SaveAsync();

            // On a failed save the window stays open with its data, and OnSaved is not raised.
            if (isSaved == false) return;

            // Setting DialogResult closes a window shown with ShowDialog. The flag below and the
            // event are handled afterwards, from within the same handler.
            this.DialogResult = true;

            this.hasNotSavedData = false;

            // Subscribers run after DialogResult was set, so they see the rule as already saved.
            this.OnSaved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 조회 버튼 클릭 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            await this.ViewModel.SearchAsync();

            // Running a search checks the apply-immediately box, so the rule is marked to apply to
            // the mails just listed unless the user unchecks it again.
            this.ceApplyImmediately.IsChecked = true;

            // SizeToContent must be switched to Manual first; while it is Height, WPF keeps
            // resizing the window to its content and the height set below would not stick.
            this.SizeToContent = System.Windows.SizeToContent.Manual;

            this.ResizeMode = ResizeMode.CanResizeWithGrip;

            // The height only ever grows, to the screen height minus 2, so a window the user
            // already made taller keeps its size. Each call reads the screen rectangle again.
            if (this.Height < SystemParameters.WorkArea.Height - 2)
                this.Height = SystemParameters.WorkArea.Height - 2;

            // The result list stays collapsed until the first search, so before that the window
            // takes only the height of the conditions and actions.
            this.bMailList.Visibility = Visibility.Visible;
        }



        /// <summary>
        /// 윈도우가 닫히기 직전 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            // The searched mail list is emptied on every close, whether saved or cancelled.
            this.ViewModel.EmptyMailMessageList();
        }


        /// <summary>
        /// 메일 목록에서 더블 클릭했을 떄
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MilcMailList_MailItemDoubleClick(object sender, MailMessageVM mailMessageVM)
        {
            await MailWindowExtensions.OpenNewWindow(this, mailMessageVM);
        }

        /// <summary>
        /// 적용 프로젝트 선택 버튼에 대한 클릭 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectProjectButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectProject();
        }

        /// <summary>
        /// 적용 프로젝트 선택 팝업 열기
        /// </summary>
        /// <returns></returns>
        private bool SelectProject()
        {
            var ptw = new ProjectTreeWindow(this.projectVM) { Owner = this };
            var isClosedFromDialog = ptw.ShowDialog();

            if ((isClosedFromDialog ?? false) == false) return false;

            // This replaces the project only when the tree window closes with true.
            this.ViewModel.SelectedProjectVM = ptw.SelectedProjectItemVM;

            return true;
        }

        /// <summary>
        /// 값이 입력되면 보낸 사람 확인란 체크, 비어 있으면 보낸 사람 필터 제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GteFrom_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Text made only of whitespace counts as empty. Non-empty text only checks the box; it
            // does not add or update a filter here.
            if (!string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                this.ceFrom.IsChecked = true;
                return;
            }

            // Only the first From filter is removed; any duplicates of the same type remain in the
            // list.
            var mailFilter = this.ViewModel.MailFilterList.FirstOrDefault(x => x.FilterType == MailFilterType.From);

            if (mailFilter == null) return;

            this.ViewModel.MailFilterList.Remove(mailFilter);
        }

        /// <summary>
        /// 값이 입력되면 받는 사람 확인란 체크, 비어 있으면 받는 사람 필터 제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GteTo_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                this.ceTo.IsChecked = true;
                return;
            }

            // Only the first To filter is removed.
            var mailFilter = this.ViewModel.MailFilterList.FirstOrDefault(x => x.FilterType == MailFilterType.To);

            if (mailFilter == null) return;

            this.ViewModel.MailFilterList.Remove(mailFilter);
        }

        /// <summary>
        /// 값이 입력되면 제목 확인란 체크, 비어 있으면 제목 필터 제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GteSubject_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                this.ceSubject.IsChecked = true;
                return;
            }

            var mailFilter = this.ViewModel.MailFilterList.FirstOrDefault(x => x.FilterType == MailFilterType.Subject);

            if (mailFilter == null) return;

            this.ViewModel.MailFilterList.Remove(mailFilter);
        }

        /// <summary>
        /// 값이 입력되면 포함 단어 확인란 체크, 비어 있으면 포함 단어 필터 제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GteHasWord_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                this.ceHasWord.IsChecked = true;
                return;
            }

            // The has-word field maps to the Body filter type.
            var mailFilter = this.ViewModel.MailFilterList.FirstOrDefault(x => x.FilterType == MailFilterType.Body);

            if (mailFilter == null) return;

            this.ViewModel.MailFilterList.Remove(mailFilter);
        }

        /// <summary>
        /// 값이 입력되면 제외 단어 확인란 체크, 비어 있으면 제외 단어 필터 제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GteDoesntHave_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                this.ceDoesntHave.IsChecked = true;
                return;
            }

            // The excluded-word field maps to the Exclusion filter type.
            var mailFilter = this.ViewModel.MailFilterList.FirstOrDefault(x => x.FilterType == MailFilterType.Exclusion);

            if (mailFilter == null) return;

            this.ViewModel.MailFilterList.Remove(mailFilter);
        }

        /// <summary>
        /// 발신자 추가 버튼 선택
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectForwardMailAddressListButton_Click(object sender, RoutedEventArgs e)
        {
            RuleForwardRegisterWindow.SelectFilterForwardMailAddress(this, this.ViewModel);
        }

        /// <summary>
        /// 프로젝트를 체크하면 성공했든, 실패했든 프로젝트 트리 윈도우 보여지게 함.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CeProject_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.ceProject.IsChecked;

            if (isChecked == false) return;

            if (this.ViewModel.SelectedProjectVM != null) return;

            //비고) 체크박스 체크 상태가 보여지도록 선택 창을 여는 코드를 Render 우선순위로 호출함.
            this.Dispatcher.Invoke(() => this.SelectProject(), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// 라벨 또는 폴더 이동을 체크하면 성공했든, 실패했든 라벨 또는 폴더 윈도우 보여지게 함.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CeFolder_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.ceFolder.IsChecked;

            if (isChecked == false) return;

            if (this.ViewModel.SelectedFolder != null) return;

            //비고) 체크박스 체크 상태가 보여지도록 선택 창을 여는 코드를 Render 우선순위로 호출함.
            this.Dispatcher.Invoke(() => this.SelectFolder(), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// 라벨 또는 폴더 이동을 체크하면 성공했든, 실패했든 라벨 또는 폴더 윈도우 보여지게 함.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CeLabel_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.ceLabel.IsChecked;

            if (isChecked == false) return;

            if (this.ViewModel.SelectedMailLabel != null) return;

            //비고) 체크박스 체크 상태가 보여지도록 선택 창을 여는 코드를 Render 우선순위로 호출함.
            this.Dispatcher.Invoke(() => this.SelectLabel(), System.Windows.Threading.DispatcherPriority.Render);
        }


        /// <summary>
        /// 다른 사람에게 메일 전달을 체크하면 성공했든, 실패했든 다른 사람에게 메일 주소 선택 윈도우 보여지게 함.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CeForward_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.ceForward.IsChecked;

            if (isChecked == false) return;

            if (this.ViewModel.FilterForwardMailAddressList != null &&
                this.ViewModel.FilterForwardMailAddressList.Any()) return;

            //비고) 체크박스 체크 상태가 보여지도록 선택 창을 여는 코드를 Render 우선순위로 호출함.
            this.Dispatcher.Invoke(() => RuleForwardRegisterWindow.SelectFilterForwardMailAddress(this, this.ViewModel), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// 사용자 정의 메뉴를 체크하면 성공했든, 실패했든 사용자 정의 메뉴 선택 윈도우 보여지게 함.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CeCustomMenu_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.ceCustomMenu.IsChecked;

            if (isChecked == false) return;

            if (this.ViewModel.CustomMailMenu != null) return;

            //비고) 체크박스 체크 상태가 보여지도록 선택 창을 여는 코드를 Render 우선순위로 호출함.
            this.Dispatcher.Invoke(() => this.SelectCustomMailMenu(), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// 사용자 정의 메뉴 버튼을 클릭했을 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectCustomMailMenuButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectCustomMailMenu();
        }

        /// <summary>
        /// 사용자 정의 메뉴 선택하기
        /// </summary>
        /// <returns></returns>
        private bool SelectCustomMailMenu()
        {
            // The current menu id, or null, is passed so the dialog can start from the existing
            // choice.
            var cmmsd = new CustomMailMenuSelectDialog(this, this.ViewModel.CustomMailMenu?.Id);

            var isClosedFromDialog = cmmsd.ShowDialog();

            if ((isClosedFromDialog ?? false) == false) return false;

            // The menu is replaced only when the dialog closes with true.
            this.ViewModel.CustomMailMenu = cmmsd.SelectedMenu;

            return true;
        }
    }
}
