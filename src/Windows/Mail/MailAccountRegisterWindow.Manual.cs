/*
 * Handles the user events of the mail account registration window: Microsoft 365 shared and group
 * mailboxes, manual server setup, a mock account, and import period selection. Most handlers first
 * await viewModel.InitSubmitTask with a status text, then call a view-model submit or
 * page-navigation method. Manual submit runs CheckManualInfo first, which shows a message and
 * moves focus to the first missing field. The ManualTabControl selection decides which password or
 * email box gets focus and what the tab toggle button reads. momSigninMailbox is cleared before
 * each move to the group mailbox page.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailAccountRegisterWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailAccountRegisterWindow : BaseWindow
    {
        #region ms365 그룹
        /// <summary>
        /// Any change of the shared mailbox host selection resets the view model's submit state.
        /// </summary>
        private async void CbeSharedMailboxHost_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            await viewModel.InitSubmitTask("Ms365 정보 초기화");

            await Task.Delay(100);
        }

        /// <summary>
        /// The reset runs before AddSharedMailbox, so the add starts from a freshly initialised
        /// submit state.
        /// </summary>
        private async void BtnSharedMailboxOk_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.InitSubmitTask("Ms365 정보 초기화");

            await viewModel.AddSharedMailbox();
        }
        private void Ms365Group_Click(object sender, RoutedEventArgs e)
        {
            // Resets the group state in the view model, then shows the group tab with keyboard
            // focus on the host combo box.
            viewModel.InitMs365Group();

            TabControl.SelectedItem = TiMs365Group;
            FocusManager.SetFocusedElement(this, cbeGroupMailboxHost);
        }

        private async Task MoveToGroupMailboxReconnect()
        {
            // The submit state is reset and momSigninMailbox is cleared before MoveToGroupMailbox,
            // so the group page is entered with no mailbox held from an earlier sign-in.
            await viewModel.InitSubmitTask("전송 정보 초기화 중");

            momSigninMailbox = null;

            MoveToGroupMailbox();
        }
        #endregion

        #region 유니버셜
        /// <summary>
        /// Follows the same reset, clear and navigate sequence as MoveToGroupMailboxReconnect, with
        /// a different status text.
        /// </summary>
        private async void BtnLoadGroups_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.InitSubmitTask("정보 초기화 중");

            momSigninMailbox = null;

            MoveToGroupMailbox();
        }

        private async void BtnGroupMailboxOk_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.InitSubmitTask("정보 초기화 중");

            SubmitGroupMailbox();
        }

        private async Task SubmitGroupMailbox()
        {
            await viewModel.AccountRegisterSubmitOrigin();
        }
        #endregion

        #region Manual
        private async void Manual_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.InitSubmitTask("정보 초기화 중");

            MoveToManual();
        }

        private async Task MoveToManual()
        {
            // The page index is the integer value of MailType.Manual.
            MoveToPage((int)MailType.Manual);
        }

        private void Mock_Click(object sender, RoutedEventArgs e)
        {
            TabControl.SelectedItem = TiMock;
        }

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Two guards come first: manual registration must be enabled and CheckManualInfo must
            // pass. Only then is the submit state reset and the manual submit run.
            if (!viewModel.IsManualAccountEnabled)
                return;
            
            if (!CheckManualInfo())
                return;

            await viewModel.InitSubmitTask("정보 초기화 중");

            await viewModel.AccountRegisterSubmitManual();
        }

        private async void BtnMockOk_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.InitSubmitTask("정보 초기화 중");

            await viewModel.AccountRegisterSubmitMock();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. For example, if both email
        /// and password are empty, only the email message appears and focus goes to the email box.
        /// </summary>
        private bool CheckManualInfo()
        {
            if (viewModel.MailAccount.EmailAddress.IsEmpty())
            {
                MessageBoxUtil.ShowNotInputEmail(this);
                FocusToManualEmail();
                return false;
            }

            if (viewModel.MailAccount.Password.IsEmpty())
            {
                MessageBoxUtil.ShowNotInputPassword(this);

                // Each tab has its own password box, so focus goes to the one on the visible tab.
                // If neither tab is selected, focus is left unchanged.
                if (ManualTabControl.SelectedItem == TiManualSimple)
                    FocusManager.SetFocusedElement(this, pbeManualSimplePassword);
                else if (ManualTabControl.SelectedItem == TiManualDetail)
                    FocusManager.SetFocusedElement(this, pbeManualDetailPassword);
                return false;
            }


            if (viewModel.MailAccount.IncomingServer.Host.IsEmpty())
            {
                MessageBoxUtil.ShowNotInputEmailInComingServer(this);
                FocusManager.SetFocusedElement(this, teManualIncomingServer);
                // The server host boxes are on the detail tab, so that tab is shown for the
                // focused field.
                ChangeManualTab(TiManualDetail);
                return false;
            }

            if (viewModel.MailAccount.OutgoingServer.Host.IsEmpty())
            {
                MessageBoxUtil.ShowNotInputEmailOutGoingServer(this);
                FocusManager.SetFocusedElement(this, teManualOutgoingServer);
                ChangeManualTab(TiManualDetail);
                return false;
            }

            var obj = viewModel.MailAccount;

            // A separate outgoing user name is required only when SMTP authentication is on and a
            // separate account is chosen. If either flag is off, an empty user name passes.
            if (obj.UseSmtpAuthentication
                && obj.OutgoingServer.UseSeparateAccount
                && obj.OutgoingServer.UserName.IsEmpty())
            {
                MessageBoxUtil.ShowDetailSettingCheckPlease(this);
                
                ChangeManualTab(TiManualDetail);

                FocusToOutgoingUserName();

                return false;
            }

            return true;
        }

        private void BtnManualTabChange_Click(object sender, RoutedEventArgs e)
        {
            // Switches from simple to detail. Any other selection switches to simple.
            ChangeManualTab(ManualTabControl.SelectedItem == TiManualSimple 
                ? TiManualDetail 
                : TiManualSimple);

            // 이메일 입력 창에 포커스
            FocusToManualEmail();
        }
        #endregion

        #region 주기 선택
        /// <summary>
        /// Hides the tabs, shows the duplicate message and sets DialogResult to false, which closes
        /// the window when it was shown modally. Returns true so the caller can stop.
        /// </summary>
        private bool CloseIfDuplicateAccount()
        {
            if (IsDuplicateAccount())
            {
                // 중복으로 Disable 일때.
                TabControl.Visibility = Visibility.Hidden;
                MessageBoxUtil.ShowIsDuplicateAccount(this);
                DialogResult = false;
                return true;
            }
            return false;
        }

        private void MoveToPeriodSelectionPage()
        {
            // This call refreshes IsDisableOnlyAllImport. When that flag is set, the period page
            // is skipped.
            viewModel.ExsistAllImportAccountOrNot();

            if (viewModel.IsDisableOnlyAllImport)
                MoveToImportDataCountPage();
            else
                TabControl.SelectedItem = TiPeriodSelection;
        }

        private bool IsDuplicateAccount()
        {
            var SetOfAccountVM = CachedObject.MailAccounts;
            // Group mailboxes are never reported as duplicates. Other accounts match when their
            // email address equals the address of a cached account.
            if (viewModel.MailAccount.IsGroupMailBox()) return false;
            var email = viewModel.MailAccount.EmailAddress;
            return SetOfAccountVM.Any(account => account.MailAccount.EmailAddress == email);
        }
        
        private void PeriodOK_Click(object sender, RoutedEventArgs e)
        {
            // The period is applied before navigation so the count page works with the chosen
            // range.
            viewModel.ApplyImportPeriod();

            MoveToImportDataCountPage();
        }
        #endregion
        
        #region 간편/상세 설정 페이지
        private void ChangeManualTab(DXTabItem tab)
        {
            ManualTabControl.SelectedItem = tab;

            // The label names the other tab: "상세 설정" (detail) while simple is shown, otherwise "간편
            // 설정" (simple).
            btnManualTabChange.Content = tab == TiManualSimple ? "상세 설정" : "간편 설정";
        }

        /// <summary>
        /// 간편/상세 설정에서 이메일에 포커스를 준다. (Enter를 여러번 누르지 않아도 바로 계정 추가
        /// </summary>
        private void FocusToManualEmail()
        {
            // 페이지에 처음에 들어갔으면 현재 보이는 페이지에 포커스
            if (ManualTabControl.SelectedItem == TiManualSimple)
                FocusManager.SetFocusedElement(this, teManualSimpleEmail);
            else if (ManualTabControl.SelectedItem == TiManualDetail)
                FocusManager.SetFocusedElement(this, teManualDetailEmail);
        }
        #endregion
    }
}
