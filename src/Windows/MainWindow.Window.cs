using DevExpress.Xpf.Core;
using LanvaNo.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Controls.Schedule;
using LanvaNo.Controls.Vessel;
using LanvaNo.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvaNo.Windows
{
    /// <summary>
    /// The main window's own make-up: its constructor, the elements that the fields declare (built
    /// in code, as the window has no XAML) and the tabs' controls.
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        readonly PortalVM viewModel;

        DispatcherTimer dateUpdateTimer;

        bool isSignOutClosing = false;
        Task signOutWaitTask;

        bool isClosed = false;
        bool isMailLoaded;
        Action DateChangedHandler;

        bool isNoticeReceived = false;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private bool isTrayQuit;

        internal MainWindow wndWindow;
        internal DevExpress.Mvvm.UI.NotificationService NotificationService;
        internal SimpleButton SbSign;
        internal SimpleButton SbFeedback;
        internal SimpleButton SbHelp;
        internal LoadingDecorator ldLoading;
        internal SimpleButton sbServerInformation;
        internal SimpleButton sbNoticeAlarm;
        internal SimpleButton SbUpdate;
        internal SimpleButton SbOption;
        internal DraggableStackPanel spTabHeaders;
        internal System.Windows.Controls.Grid gMail;
        internal SimpleButton SbMail;
        internal System.Windows.Controls.Grid gMma;
        internal SimpleButton SbMailAnalyzer;
        internal System.Windows.Controls.Grid gSchedule;
        internal SimpleButton SbSchedule;
        internal System.Windows.Controls.Grid gContact;
        internal SimpleButton SbContact;
        internal System.Windows.Controls.Grid gCard;
        internal SimpleButton SbCard;
        internal System.Windows.Controls.Grid gVesselManager;
        internal SimpleButton SbVessel;
        internal DXTabControl TcMain;
        internal DXTabItem TiMail;
        internal DXTabItem TiSchedule;
        internal DXTabItem TiContact;
        internal DXTabItem TiCardManager;
        internal DXTabItem TiMailAnalyzer;
        internal DXTabItem TiMmaPromotion;
        internal DXTabItem TiVesselManager;
        internal System.Windows.Controls.Grid gProject;
        internal SimpleButton SbProject;
        internal DXTabItem TiProject;
        internal System.Windows.Controls.Grid gCirculation;
        internal SimpleButton SbCirculation;
        internal DXTabItem TiCirculation;

        public MainWindow(PortalVM viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            CreateTabControls();
            Loaded += MainWindow_Loaded;
            Closed += Window_Closed;
            Closed += MainWindow_Closed;
            PreviewKeyDown += Window_PreviewKeyDown;
            LocationChanged += WndWindow_LocationChanged;
            SignInVM.SignedIn += SignInVM_SignedIn;
            SignInVM.SignedOutWithSessionError += SignInVM_SignedOutWithSessionError;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyNotificationDuration();
            StartDateUpdateTimer();
            InitializeTrayIcon();
            CheckConnection();
            InitializeNoticeManager();
            ActivateDefaultTab();
            await viewModel.LoadMailAsync();
            await InitializeMailControlAsync();
            isMailLoaded = true;
        }

        /// <summary>What the window started is stopped, and the shared view models let go of it.</summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            StopDateUpdateTimer();
            FinalizeTrayIcon();
            FinalizeNoticeManager();
            SignInVM.SignedIn -= SignInVM_SignedIn;
            SignInVM.SignedOutWithSessionError -= SignInVM_SignedOutWithSessionError;
            App.UIOptionManager.NotificationDurationSecondsChanged -= UIOptionManager_NotificationDurationSecondsChanged;
        }

        /// <summary>
        /// The tabs' controls, made once here: the mail, mail analysis, project and circulation
        /// controls, and those of CreateBuiltTabControls.
        /// </summary>
        private void CreateTabControls()
        {
            TiMail.Content = mailControl = new LanvaNo.Controls.Mail.MailControl { DataContext = viewModel.MailVM, CirculationVM = MessageLauncher.ViewModelFactory.GetInstance().CirculationVM };
            CreateBuiltTabControls();
            GetMmaControl();
            TiProject.Content = CreateProjectTab();
            TiCirculation.Content = CreateCirculationTab();
        }

        /// <summary>The controls of the tabs whose areas are in the build: schedule, cards, contacts, vessels.</summary>
        private void CreateBuiltTabControls()
        {
            TiSchedule.Content = new ScheduleManagerControl();
            GetCardControl();
            GetAddressBookControl();
            TiVesselManager.Content = new VesselControl();
        }

        /// <summary>Builds the elements that the fields name: toolbar, tab headers, tabs.</summary>
        private void InitializeComponent()
        {
            wndWindow = this;
            Title = "LanvaNo";
            Width = 1280;
            Height = 800;
            NotificationService = new DevExpress.Mvvm.UI.NotificationService();

            SbSign = ToolbarButton("Sign", SbSign_Click);
            SbFeedback = ToolbarButton("Feedback", FeedbackButton_Click);
            SbHelp = ToolbarButton("Help", SbHelp_Click);
            sbServerInformation = ToolbarButton("Server", SbServerInformation_Click);
            sbNoticeAlarm = ToolbarButton("Notices", SbNoticeAlarm_Click);
            sbNoticeAlarm.Visibility = Visibility.Hidden;
            SbUpdate = ToolbarButton("Update", UpdateButton_Click);
            SbOption = ToolbarButton("Options", SbOption_Click);
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in new[] { sbNoticeAlarm, SbUpdate, sbServerInformation, SbHelp, SbFeedback, SbOption, SbSign })
                toolbar.Children.Add(button);

            spTabHeaders = new DraggableStackPanel { Orientation = Orientation.Horizontal };
            TcMain = new DXTabControl();
            (gMail, SbMail, TiMail) = Tab("Mail");
            (gMma, SbMailAnalyzer, TiMailAnalyzer) = Tab("Mail analysis");
            (gProject, SbProject, TiProject) = Tab("Projects");
            (gCirculation, SbCirculation, TiCirculation) = Tab("Circulation");
            (gSchedule, SbSchedule, TiSchedule) = Tab("Schedule");
            (gContact, SbContact, TiContact) = Tab("Contacts");
            (gCard, SbCard, TiCardManager) = Tab("Cards");
            (gVesselManager, SbVessel, TiVesselManager) = Tab("Vessels");
            TiMmaPromotion = new DXTabItem { Visibility = Visibility.Collapsed };
            TcMain.Items.Add(TiMmaPromotion);
            TcMain.SelectionChanged += TcMain_SelectionChanged;

            var header = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Right);
            header.Children.Add(toolbar);
            header.Children.Add(spTabHeaders);
            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(TcMain);
            ldLoading = new LoadingDecorator { Content = root };
            Content = ldLoading;
        }

        private static SimpleButton ToolbarButton(string text, RoutedEventHandler click)
        {
            var button = new SimpleButton { Content = text, Margin = new Thickness(2) };
            button.Click += click;
            return button;
        }

        /// <summary>A tab: its header (a grid with the tab's button) and its page, whose header stays hidden.</summary>
        private (System.Windows.Controls.Grid, SimpleButton, DXTabItem) Tab(string text)
        {
            var button = new SimpleButton { Content = text, ButtonKind = ButtonKind.Toggle, Margin = new Thickness(2) };
            button.Click += SbButton_Click;
            var grid = new System.Windows.Controls.Grid();
            grid.Children.Add(button);
            spTabHeaders.Children.Add(grid);
            var tab = new DXTabItem { Header = text, Visibility = Visibility.Collapsed };
            TcMain.Items.Add(tab);
            return (grid, button, tab);
        }

        /// <summary>True while an options window that this window owns is open.</summary>
        public bool IsOptionPanelOpened => OwnedWindows.OfType<OptionWindow>().Any();

        /// <summary>Selects a tab and checks its header's button.</summary>
        public void ShowTab(DXTabItem tab)
        {
            CheckTabButtonOf(tab);
            TcMain.SelectedItem = tab;
        }

        /// <summary>
        /// Opens what the command line names: a webcal: feed goes to the schedule tab's subscription
        /// request; a mailto: link opens the compose window with it; a mail file (.eml) opens in the
        /// message window.
        /// </summary>
        public async Task OpenStartArgumentAsync(StartArgument argument)
        {
            switch (argument.Kind)
            {
                case StartArgumentKind.Webcal:
                    ShowScheduleTab();
                    ((ScheduleManagerControl)TiSchedule.Content).RequestSubscription(argument.Value);
                    break;
                case StartArgumentKind.MailTo:
                    OpenMailToLink(argument.Value);
                    break;
                case StartArgumentKind.MailFile:
                    await ProcessEmlFileAsync(argument.Value);
                    break;
                // A project mail file (.neml) opens in the compose window.
                case StartArgumentKind.ProjectMailFile:
                    LanvaNo.Windows.Mail.MailSendWindow.LoadAsNeml(OnlineMailAccountVMs(), LanvaNo.ViewModel.Mail.NemlData.Load(argument.Value), this).Show();
                    break;
            }
        }

        /// <summary>The feedback window: what the user writes goes to the server.</summary>
        private void FeedbackButton_Click(object sender, RoutedEventArgs e) => new FeedbackWindow(this).ShowDialog();

        /// <summary>The newest setup that the server's update service offers is installed, or the user is told the program is up to date.</summary>
        private async void UpdateButton_Click(object sender, RoutedEventArgs e) => await this.UpdateSetup(null);

        /// <summary>The signed-in user's sign-in.</summary>
        private SignInVM SignInfo => SignInVM;

        private void OpenVesselManager() => TcMain.SelectedItem = TiVesselManager;

        /// <summary>The mail tab shown again: the accounts' folders are read again (the load handler reads them first).</summary>
        private void RefreshMailView()
        {
            if (isMailLoaded)
                _ = viewModel.MailVM.LoadAsync();
        }
    }

    /// <summary>Where Windows keeps the programs that start at sign-in, and this program's entry there.</summary>
    internal static class ConstantValue
    {
        public const string strKeyRunEntryRegistry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string strKeyRunAsLogin = "LanvaNo";
        public static string strValueRunAsLogin => Environment.ProcessPath;
    }
}
