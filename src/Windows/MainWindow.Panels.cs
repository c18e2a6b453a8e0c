using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using Jaldevo.Core.Common;
using LanvaNo.Controls.Card;
using LanvaNo.Controls.Contacts;
using LanvaNo.Controls.Mail;
using LanvaNo.Controls.Mma;
using LanvaNo.Controls.Schedule;
using LanvaNo.ViewModel.Card.Tonnage;
using DF = System.Windows.Forms;

namespace LanvaNo.Windows
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        #region [Method]

        /// <summary>
        /// 게시판 -> 메일 리스트 Control
        /// </summary>
        private void OpenCardManager()
        {
            // All tab controls share the mail control's DataContext, so mailControl must be
            // created before any Open* method runs.
            var cardControl = new CardManagerControl { DataContext = mailControl.DataContext };

            cardControl.SendButtonClicked += CardManagerControl_SendButtonClicked;
            cardControl.OnShowMail += CardManagerControl_OnShowMail;
            cardControl.NewVesselButtonClicked += CardManagerControl_NewVesselButtonClicked;
            cardControl.OnShowSentCardMail += CardManagerControl_OnShowSentCardMail;
            cardControl.CirculationButtonClicked += CardManagerControl_CirculationButtonClicked;

            TiCardManager.Content = cardControl;
        }

        /// <summary>
        /// 주소록
        /// </summary>
        private void OpenAddressBook()
        {
            var addressBookControl = new AddressBookControl { DataContext = mailControl.DataContext };

            addressBookControl.NewCirculationWithContactsClicked += AddressBookControl_NewCirculationWithContactsClicked;
            addressBookControl.NewCirculationWithGroupClicked += AddressBookControl_NewCirculationWithGroupClicked;
            addressBookControl.SendEmailWithContactsClicked += AddressBookControl_SendEmailWithContactsClicked;
            addressBookControl.SendEmailWithGroupClicked += AddressBookControl_SendEmailWithGroupClicked;

            TiContact.Content = addressBookControl;
        }

        /// <summary>
        /// 화면 크기 기준으로 크기 계산
        /// </summary>
        /// <returns></returns>
        private Size ComputeTrayPopupSize()
        {
            // 95% of the primary screen in WPF device-independent units, so a popup sized this way
            // leaves a margin at the screen edge. For example, 1920 by 1080 gives 1824 by 1026
            // before the DPI-aware rounding.
            var pxWidthForScreen = System.Windows.SystemParameters.PrimaryScreenWidth * 19 / 20;
            var pxHeightForScreen = System.Windows.SystemParameters.PrimaryScreenHeight * 19 / 20;

            // Both dimensions are rounded against the DPI of this window's visual, so the same
            // screen width can produce different integer sizes on monitors with different scaling.
            return new Size
                (
                CommonExtensionMethods.RoundDoubleAsInt(pxWidthForScreen, VisualTreeHelper.GetDpi(this)),
                CommonExtensionMethods.RoundDoubleAsInt(pxHeightForScreen, VisualTreeHelper.GetDpi(this))
                );
        }

        /// <summary>
        /// 알림창 표시 시간 설정
        /// </summary>
        private void ApplyNotificationDuration()
        {
            // The stored option goes through ParseToSeconds before use, and the handler subscribed
            // below is where later changes to the option are picked up.
            var durationSeconds = UIOptionManager.ParseToSeconds(App.UIOptionManager.NotificationDurationSeconds);
            NotificationService.CustomNotificationDuration = TimeSpan.FromSeconds(durationSeconds);

            // Each call adds another subscription, so this is meant to run once per window.
            // Repeated calls would run the handler several times for each change.
            App.UIOptionManager.NotificationDurationSecondsChanged += UIOptionManager_NotificationDurationSecondsChanged;
        }

        /// <summary>
        /// [Method] 자동실행 Check Box가 체크되어있는 지 확인해주는 함수
        /// 설정 프로그램 대표 목록
        /// HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run
        /// </summary>
        /// <returns></returns>
        internal static bool HasRegistryFlag()
        {
            String value;
            // A missing Run key gives null, and a missing or null value gives an empty string.
            // Either way the result is false and no exception is thrown.
            using (var rKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConstantValue.strKeyRunEntryRegistry)
                )
            {
                value = rKey?.GetValue(ConstantValue.strKeyRunAsLogin)?.ToString() ?? string.Empty;
            }

            // The comparison ignores case, so a stored value differing only in letter case still
            // counts as auto-start being enabled.
            bool result = string.Equals(value, ConstantValue.strValueRunAsLogin, StringComparison.OrdinalIgnoreCase);
            return result;
        }

        #region [Tab 전환 및 설정]

        /// <summary>
        /// 첫번째 탭 헤더 버튼에 해당하는 Tab을 활성화해주는 메서드
        /// </summary>
        private void ActivateDefaultTab()
        {
            // First() throws if spTabHeaders holds no Grid, so at least one header Grid must exist
            // before this runs. A null button from FirstOrDefault reaches the click handler
            // unchanged.
            var firstGrid = spTabHeaders
                .Children
                .OfType<Grid>()
                .First();

            var clickButton = firstGrid
                .Children
                .OfType<SimpleButton>()
                .FirstOrDefault(); 

            // The vessel and mail analyzer tabs need a signed-in user. When one of them is the
            // first header, no tab is activated rather than opening it signed out.
            if ((clickButton == SbVessel || clickButton == SbMailAnalyzer) && !this.SignInfo.IsSignedIn)
            {
                return;
            }

            SbButton_Click(clickButton, new RoutedEventArgs());
        }

        /// <summary>
        /// SecondaryMailControl
        /// 게시판 트리에서 전역으로 처리해야하기 때문에 큰틀에서 먼저 작업해놓고 넣어줌
        /// </summary>
        /// <returns></returns>
        private Task InitializeMailControlAsync()
        {
            return this.mailControl.SecondaryMailControlLoad();
        }

        /// <summary>
        /// 발송지키미 열기
        /// 각 Control 담당 ViewModel의 Open 커맨드 실행
        /// </summary>
        private void OpenMailAnalyzerPanel()
        {
            // Nothing happens until OpenMailAnalyzer has put an MmaManagerControl into the tab.
            // Calling this earlier is a silent no-op.
            if (!(TiMailAnalyzer.Content is MmaManagerControl mmaManagerControl))
            {
                return;
            }

            mmaManagerControl.ExecuteCommand(ControlViewModel.OpenModeRefresh, null);
        }

        /// <summary>
        /// 발송지키미 -> 메일 리스트 Control
        /// </summary>
        private void OpenMailAnalyzer()
        {
            TcMain.SelectedItem = TiMailAnalyzer;
#if MMAMANAGERCONTROL
            var mmaControl = new MmaManagerControl { DataContext = mailControl.DataContext };

            // 이벤트 추가
            mmaControl.ReplyButtonClicked += MmaControl_ReplyButtonClicked;
            mmaControl.OnShowMail += MmaControl_OnShowMail;
            mmaControl.NewVesselButtonClicked += MmaManagerControl_NewVesselButtonClicked;
            mmaControl.ExportToCsvButtonClicked += MmaControl_ExportToCsvButtonClicked;
            mmaControl.SaveToAddressBookButtonClicked += MmaControl_SaveToAddressBookButtonClicked;
            mmaControl.ForwardButtonClicked += MmaControl_ForwardButtonClicked;
            mmaControl.NewCardButtonClicked += MmaControl_NewCardButtonClicked;
            mmaControl.ReplyToCardContactClicked += MmaControl_ReplyToCardContactClicked;

            // 화면에 삽입
            TiMailAnalyzer.Content = mmaControl;
#endif
        }

        /// <summary>
        /// 스케쥴 페이지
        /// </summary>
        private void OpenSchedule()
        {
            var scheduleControl = new ScheduleManagerControl { DataContext = mailControl.DataContext };

            TiSchedule.Content = scheduleControl;
        }

        #endregion

        /// <summary>
        /// 메일 창에 로딩 표출
        /// </summary>
        /// <param name="userControl"></param>
        /// <param name="taskFunction"></param>
        internal static async Task RunUserControlTaskAsync(UserControl userControl, Func<Task> taskFunction)
        {
            // SetCurrentValue keeps any binding on IsEnabled in place. The control is re-enabled
            // even if taskFunction throws.
            userControl.SetCurrentValue(IsEnabledProperty, false);
            try
            {
                await taskFunction();
            }
            finally
            {
                userControl.SetCurrentValue(IsEnabledProperty, true);
            }
        }

        /// <summary>
        /// 활성화된 창 호출 메서드
        /// </summary>
        /// <returns></returns>
        internal static System.Windows.Window FindOpenWindow()
        {
            // Returns null when no window of the application is active, for example while the app
            // is minimized to the tray. Callers must handle that.
            return Application.Current
                                .Windows
                                .OfType<System.Windows.Window>()
                                .FirstOrDefault(window => window.IsActive);
        }

        /// <summary>
        /// 트레이 메뉴 -> 열기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTrayOpenClicked(object sender, EventArgs args)
        {
            // A hidden or minimized window is shown and restored before being brought forward.
            this.Show();
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
        }

        /// <summary>
        /// 트레이 메뉴 -> 종료
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTrayQuitClicked(object sender, EventArgs args)
        {
            // The flag is set before Close so that closing handlers can tell a real quit apart
            // from a close that should only hide to the tray.
            isTrayQuit = true;
            this.Close();
        }

        #endregion


    }
}
