/*
 * Initializes the control behind each tab of the main window when that tab is selected, and loads
 * the mail view and accounts in a fixed order. Mail-related tabs go through SyncInitializeAsync
 * with a callback, while the card, schedule, contact and vessel tabs call Initialize with this
 * window and true. LoadMailAccounts stops early if the default tab change fails, and it sets up
 * the mail control when no account is active. The title converter is used inline in XAML and
 * converts one way only.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Forms;
using Jaldevo.App.Logs;
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using Jaldevo.Common;
using Jaldevo.App.Controls.WebView2;
using System.Collections.ObjectModel;
using System.Text;
using LanvaNo.Services;
using LanvaNo.Schedule;
using System.Linq;
using LanvaNo.Controls.Mail;
using LanvaNo.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.MaritimeEdge;
using LanvaNo.ViewModel;
using LanvaNo.Saving;
using LanvaNo.Project;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace LanvaNo.Windows
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// MainWindow 탭 변경 시 동작
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MainTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            // Only the newly selected item is compared, and a tab not matched by any branch leaves
            // everything unchanged.
            if (e.NewSelectedItem == TiMail)
            {
                // The callback InitializeMailControlAsync is handed to SyncInitializeAsync instead
                // of being called directly, and the handler awaits the whole operation.
                await mailControl.SyncInitializeAsync(InitializeMailControlAsync);
            }
            else if (e.NewSelectedItem == TiCardManager)
            {
                CardManagerControl.Initialize(this, true);
            }
            else if (e.NewSelectedItem == TiSchedule)
            {
                VisitScheduleControl.Initialize(this, true);

            }
            else if (e.NewSelectedItem == TiContact)
            {
                ContactControl.Initialize(this, true);

            }
            else if (e.NewSelectedItem == TiVesselManager)
            {
                // Initialize runs first, and its return value is passed straight into Init.
                VesselManagerControl.Init(VesselManagerControl.Initialize(this, true));
            }
            else if (e.NewSelectedItem == TiMailAnalyzer)
            {
                // A new view model is created on every switch to this tab, and its save method
                // becomes the callback for the analyzer control's initialization.
                MailAnalyzerViewModel curWindow = new MailAnalyzerViewModel();

                curWindow.mmaControl = MailAnalyzerControl.GetMailControl(this);
                await curWindow.mmaControl.SyncInitializeAsync(curWindow.SaveMmaControlAsync);
            }
            else if (e.NewSelectedItem == TiMmaPromotion)
            {
                // This follows the same pattern as the analyzer tab, with a fresh saver holding
                // the promotion control and supplying the callback.
                PromotionControlSaver curPWindow = new PromotionControlSaver();

                curPWindow.promotionControl = MailPromotionControl.GetMailControl(this);
                await curPWindow.promotionControl.SyncInitializeAsync(curPWindow.SavePromotionControlAsync);
            }
        }

        /// <summary>
        /// 메일 화면 및 메일 계정 로드
        /// </summary>
        private async void LoadMailAccounts()
        {
            // Views and view model data load before the tab change, so they exist even if that
            // change fails and the method returns early.
            PrepareMailWindow();
            LoadMailView();
            viewModel.LoadMail();
            LoadContents();
            LoadMailAnalyzer();

            // If switching to the default kind fails, the method skips the mail window setup, the
            // account check and the ready signal.
            if (!await ChangeTabAsync(CirculationCommandKind.Default))
            {
                return;
            }

            InitializeMailWindow();
            mailControl.Initialize();

            ObservableCollection<MailAccountVM> accounts = viewModel.MailVM.MailAccounts;
            // No account passing IsActiveAccount, including the case of an empty account list,
            // triggers the mail control setup below.
            if (!accounts.Any(IsActiveAccount))
            {
                // The window is brought forward only when it is inactive or minimized, before the
                // mail control is awaited with this window.
                if (!IsActive || WindowState == WindowState.Minimized)
                {
                    Activate();
                }

                await mailControl.InitializeAsync(this);
            }

            // The ready handler may be null, in which case the null-conditional call skips it, but
            // LoadMainView still runs.
            if (CanAccessMessages())
            {
                ReadyForMessagesHandler?.Invoke();
                LoadMainView();
            }
        }
    }

    /// <summary>
    /// Main Form Title에 대해 Databinding
    /// </summary>
    public partial class MainWindowTitleConverter : MarkupExtension, IMultiValueConverter
    {
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            // The title is computed one way only, so converting it back throws.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
