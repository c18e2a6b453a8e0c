using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Helpers;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// The register window's layout, built in code (this source holds no XAML for it): one page
    /// per way of registering, the manual page with its simple and detail tabs, and the last
    /// pages; and the steps that its pieces call.
    /// </summary>
    public partial class MailAccountRegisterWindow : IWebProcessManager
    {
        private DXTabControl TabControl, ManualTabControl;
        private DXTabItem TiSelect, TiManual, TiExchange, TiOutlook, TiOauth, TiSharedMailbox, TiMs365Group, TiMock,
            TiPeriodSelection, TiDataFilePathSelection, TiManualSimple, TiManualDetail;
        private TextEdit teManualSimpleEmail, teManualDetailEmail, teManualIncomingServer, teManualOutgoingServer,
            teManualOutgoingUserName, teExchangeEmail, teOutlookEmail;
        private PasswordBoxEdit pbeManualSimplePassword, pbeManualDetailPassword;
        private SpinEdit seManualIncomingPort, seManualOutgoingPort;
        private ComboBoxEdit cbeSharedMailboxHost, cbeGroupMailboxHost;
        private ButtonEdit beMailDirectory;
        private Button btnOk, btnManualTabChange;
        private StackPanel spGroupMailboxSelection;
        private LoadingDecorator exchangeLoadingDecorator, outlookLoadingDecorator;
        private WebView2 oauthWebBrowser;
        private TextBlock errorText;
        private string momSigninMailbox;

        private bool IsDisposed => IsClosed;

        private bool HasAuthorizationError => viewModel.ErrorMessage != null;

        private void InitializeComponent()
        {
            Title = "Mail account";
            Width = 460;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += BaseWindow_Loaded;
            ContentRendered += BaseWindow_ContentRendered;
            SizeChanged += BaseWindow_SizeChanged;
            SourceInitialized += Window_SourceInitialized;
            Closed += BaseWindow_Closed;

            var vm = (MailAccountRegisterVM)DataContext;
            vm.Registered += (sender, e) => Dispatcher.InvokeAsync(OnRegistered);

            TabControl = new DXTabControl();
            TiSelect = Page(Buttons(("IMAP", (sender, e) => ImapAccountTpi_MouseLeftButtonUp(sender, null)), ("Exchange", Exchange_Click), ("Outlook", Outlook_Click),
                ("Gmail", Gmail_Click), ("Microsoft 365", Ms365Group_Click), ("Shared mailbox", SharedMailbox_Click), ("Manual", Manual_Click), ("Mock", Mock_Click)));

            TiManualSimple = new DXTabItem { Header = "Simple", Content = Rows(
                ("Address", teManualSimpleEmail = Text("MailAccount.EmailAddress")),
                ("Password", pbeManualSimplePassword = Password())) };
            TiManualDetail = new DXTabItem { Header = "Detail", Content = Rows(
                ("Address", teManualDetailEmail = Text("MailAccount.EmailAddress")),
                ("Password", pbeManualDetailPassword = Password()),
                ("Incoming server", teManualIncomingServer = Text("MailAccount.IncomingServer.Host")),
                ("Incoming port", seManualIncomingPort = Spin("MailAccount.IncomingServer.Port")),
                ("Outgoing server", teManualOutgoingServer = Text("MailAccount.OutgoingServer.Host")),
                ("Outgoing port", seManualOutgoingPort = Spin("MailAccount.OutgoingServer.Port")),
                ("Outgoing user", teManualOutgoingUserName = Text("MailAccount.OutgoingServer.UserName"))) };
            ManualTabControl = new DXTabControl { Items = { TiManualSimple, TiManualDetail } };
            teManualDetailEmail.LostFocus += TeManualDetailEmail_LostFocus;
            foreach (var editor in new BaseEdit[] { teManualSimpleEmail, teManualDetailEmail, teManualIncomingServer, seManualIncomingPort, teManualOutgoingServer, teManualOutgoingUserName })
                editor.KeyDown += Editor_KeyDown;
            pbeManualSimplePassword.KeyDown += ComboBoxEdit_KeyDown;
            seManualOutgoingPort.KeyDown += ComboBoxEdit_KeyDown;
            errorText = new TextBlock { Foreground = System.Windows.Media.Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };
            errorText.SetBinding(TextBlock.TextProperty, new Binding(nameof(MailAccountRegisterVM.ErrorMessage)));
            btnOk = Button("OK", BtnOk_Click);
            btnManualTabChange = Button("상세 설정", BtnManualTabChange_Click);
            TiManual = Page(new StackPanel { Children = { ManualTabControl, errorText,
                Buttons(("Options", ManualAccountCustomOption_Click), ("Sync", btManualSyncClick)), btnManualTabChange, btnOk } });

            TiExchange = Page(exchangeLoadingDecorator = new LoadingDecorator { Content = Rows(("Address", teExchangeEmail = new TextEdit()),
                ("", Buttons(("OK", BtnExchangeOk_Click), ("Reload", (sender, e) => btnReloadAuthorizationGateway_Click(sender, e))))) });
            TiOutlook = Page(outlookLoadingDecorator = new LoadingDecorator { Content = Rows(("Address", teOutlookEmail = new TextEdit()),
                ("", Buttons(("OK", BtnOutlookOk_Click), ("Renew", btRenewAuthOutlookClick)))) });
            teExchangeEmail.KeyDown += ComboBoxEdit_KeyDown;
            teOutlookEmail.KeyDown += ComboBoxEdit_KeyDown;
            TiOauth = Page(oauthWebBrowser = new WebView2 { Height = 480 });
            TiSharedMailbox = Page(Rows(("Host", cbeSharedMailboxHost = new ComboBoxEdit()),
                ("", Button("OK", BtnSharedMailboxOk_Click))));
            cbeSharedMailboxHost.SetBinding(ComboBoxEdit.ItemsSourceProperty, new Binding(nameof(MailAccountRegisterVM.HostCollection)));
            cbeSharedMailboxHost.EditValueChanged += CbeSharedMailboxHost_EditValueChanged;
            cbeSharedMailboxHost.KeyDown += ComboBoxEdit_KeyDown;
            TiMs365Group = Page(spGroupMailboxSelection = Rows(("Host", cbeGroupMailboxHost = new ComboBoxEdit()),
                ("", Buttons(("Load", BtnLoadGroups_Click), ("OK", BtnGroupMailboxOk_Click)))));
            cbeGroupMailboxHost.KeyDown += ComboBoxEdit_KeyDown;
            TiMock = Page(Button("OK", BtnMockOk_Click));
            TiPeriodSelection = Page(Button("OK", PeriodOK_Click));
            TiDataFilePathSelection = Page(Rows(("Data file", beMailDirectory = new ButtonEdit()),
                ("", Buttons(("…", BtnSelectMailFilePath_Click), ("OK", DataFilePath_Click)))));

            foreach (var page in new[] { TiSelect, TiManual, TiExchange, TiOutlook, TiOauth, TiSharedMailbox, TiMs365Group, TiMock, TiPeriodSelection, TiDataFilePathSelection })
                TabControl.Items.Add(page);
            Content = TabControl;
        }

        #region Layout helpers

        private static DXTabItem Page(object content) => new DXTabItem { Content = content, Visibility = Visibility.Collapsed };

        private static Button Button(string text, RoutedEventHandler click)
        {
            var button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += click;
            return button;
        }

        private static StackPanel Buttons(params (string Text, RoutedEventHandler Click)[] buttons)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var (text, click) in buttons)
                panel.Children.Add(Button(text, click));
            return panel;
        }

        private static StackPanel Rows(params (string Label, FrameworkElement Editor)[] rows)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            foreach (var (label, editor) in rows)
            {
                if (label.Length > 0)
                    panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 4, 0, 0) });
                panel.Children.Add(editor);
            }
            return panel;
        }

        private static TextEdit Text(string path)
        {
            var editor = new TextEdit();
            editor.SetBinding(TextEdit.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return editor;
        }

        private static SpinEdit Spin(string path)
        {
            var editor = new SpinEdit { MinValue = 0, MaxValue = 65535 };
            editor.SetBinding(TextEdit.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return editor;
        }

        private static PasswordBoxEdit Password()
        {
            var editor = new PasswordBoxEdit();
            editor.SetBinding(PasswordBoxEdit.PasswordProperty, new Binding("MailAccount.Password") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return editor;
        }

        #endregion

        #region Steps

        /// <summary>
        /// After the servers took the sign-in: a new account with an address already kept is
        /// refused (an account signed in to again keeps its address), else on to the last pages.
        /// </summary>
        private void OnRegistered()
        {
            if (IsDisposed || (!viewModel.IsReconnectMode && CloseIfDuplicateAccount()))
                return;
            MoveToPeriodSelectionPage();
        }

        private void MoveToPage(int page) => TabControl.SelectedIndex = page;

        private Task NavigateSelectMailAddressPageAsync()
        {
            TabControl.SelectedItem = TiSelect;
            return Task.CompletedTask;
        }

        /// <summary>A provider's sign-in leaves its token as the password on the manual page, where the account is completed.</summary>
        private void NavigateMailAccountOptionPage() => TabControl.SelectedItem = TiManual;

        private void CompleteAuthorization() => NavigateMailAccountOptionPage();

        /// <summary>The account's mail is read from its server, so the import count page has nothing to count.</summary>
        private void MoveToImportDataCountPage() => MoveToDataFilePathSelectionPage();

        private void FocusEditor(BaseEdit editor) => FocusToEditor(editor);

        private void FocusToOutgoingUserName() => FocusToEditor(teManualOutgoingUserName);

        private void TextEditCancelProcess(object sender) => FocusToNext(sender);

        private Task ConnectExchangeAsync() => AuthorizeExchangeAsync();

        private Task ConnectOutlookAsync() => AuthorizeOutlookAsync();

        private Task RequestOutlookTokenAsync() => AuthorizeOutlookAsync();

        private async Task ConnectMs365Async()
        {
            momSigninMailbox ??= cbeGroupMailboxHost.EditValue as string;
            await viewModel.AccountRegisterSubmitOrigin();
        }

        private void MoveToGroupMailbox()
        {
            TabControl.SelectedItem = TiMs365Group;
            _ = ConnectMs365Async();
        }

        /// <summary>Gmail: the sign-in window shows the provider's page until the sign-in ends.</summary>
        private async Task SignInWithOAuth(MailSecurityProtocolEnum protocol)
        {
            var window = new GmailOAuthWindow(viewModel) { Owner = this };
            await window.ShowUntil(viewModel.AuthorizeAsync(teManualSimpleEmail.Text, authorizationCancellation.Token));
            if (!HasAuthorizationError)
                CompleteAuthorization();
        }

        private Task SetPopAccountAsync() => ImapAccountTpi_MouseLeftButtonUpAsync();

        private Task SetImapAccountAsync(string address) => ImapAccountTpi_MouseLeftButtonUpAsync();

        private Task SetExchangeNetAccountAsync(string address) => ExchangeAccountTpi_MouseLeftButtonUpAsync(address);

        private Task SetOutlookNetAccountAsync(string address) => ShowOutlookTabAsync(address);

        #endregion
    }

    /// <summary>The pages of the register window, in the order its tab control holds them.</summary>
    public enum MailType
    {
        Select,
        Manual,
        Exchange,
        Outlook,
        Oauth,
        SharedMailbox,
        Ms365Group,
        Mock,
        PeriodSelection,
        DataFilePathSelection,
    }

    public enum MailSecurityProtocolEnum
    {
        Normal,
        Oauth,
    }

    /// <summary>Told when the sign-in browser's web process is ready.</summary>
    public interface IWebProcessManager
    {
        void OnWebProcessCompleted();
    }

    /// <summary>A server typed in an editor, checked against the known ones.</summary>
    public class UrlTest
    {
        public string Url { get; set; }

        public int EncryptType { get; set; }

        public int Port { get; set; }

        public bool IsValid => !string.IsNullOrEmpty(Url) && Port > 0;
    }

    internal static class CreationHelper
    {
        public static MailAccountRegisterVM CreateComplexPocoViewModel(MailAccountRegisterWindow window)
            => MailAccountRegisterCache.Cache = new MailAccountRegisterVM();
    }

    /// <summary>The register window's view model while the window is open.</summary>
    internal static class MailAccountRegisterCache
    {
        public static MailAccountRegisterVM Cache { get; set; }
    }

    /// <summary>The accounts already kept, for the duplicate check.</summary>
    internal static class CachedObject
    {
        public static IEnumerable<MailAccountVM> MailAccounts => MailStore.Active.Accounts.Select(account => new MailAccountVM(account));
    }

    internal static class MailStrings
    {
        public const string SearchMailFile_Filter = "Mail data (*.eml)|*.eml|All files (*.*)|*.*";
    }

    internal static class MxRecordHelper
    {
        /// <summary>The domain's mail servers by the usual names (imap., mail.) that resolve.</summary>
        public static async Task<IReadOnlyList<string>> GetServersByDomain(string domain)
        {
            var servers = new List<string>();
            if (string.IsNullOrEmpty(domain))
                return servers;
            foreach (var host in new[] { "imap." + domain, "mail." + domain })
            {
                try
                {
                    if ((await Dns.GetHostAddressesAsync(host)).Length > 0)
                        servers.Add(host);
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
            }
            return servers;
        }
    }

    internal static class WebView2CustomWebUICreator
    {
        /// <summary>The sign-in browser that MSAL's interactive sign-in uses.</summary>
        public static WebView2CustomWebUi Current { get; private set; }

        public static WebView2CustomWebUi Create() => new WebView2CustomWebUi();

        public static void Register(WebView2CustomWebUi webUi)
        {
            Current = webUi;
            webUi.WebProcessManager?.OnWebProcessCompleted();
        }
    }

    internal static class BaseWindowExt
    {
        public static void OnSizeChanged(Window window) => window.UpdateLayout();

        public static void FocusComboBoxTextbox(Window window, ComboBoxEdit comboBox) => FocusManager.SetFocusedElement(window, comboBox);
    }

    internal static class MessageBoxUtil
    {
        public static void ShowNotInputEmail(Window owner) => MessageBoxService.Warning(owner, "Enter the mail address.");

        public static void ShowNotInputPassword(Window owner) => MessageBoxService.Warning(owner, "Enter the password.");

        public static void ShowNotInputEmailInComingServer(Window owner) => MessageBoxService.Warning(owner, "Enter the incoming server.");

        public static void ShowNotInputEmailOutGoingServer(Window owner) => MessageBoxService.Warning(owner, "Enter the outgoing server.");

        public static void ShowDetailSettingCheckPlease(Window owner) => MessageBoxService.Warning(owner, "Enter the outgoing server's user name.");

        public static void ShowIsDuplicateAccount(Window owner) => MessageBoxService.Warning(owner, "This account is registered already.");
    }

    internal static class MailRegisterExtensions
    {
        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        public static string GetEmailDomain(this TextEdit editor)
        {
            var text = editor.Text?.Trim() ?? "";
            return text.Contains('@') ? text.Substring(text.LastIndexOf('@') + 1) : "";
        }

        public static void SelectTabItem(this TabControl tabControl, TabItem item) => tabControl.SelectedItem = item;
    }
}

namespace LanvaNo.Windows.Mail
{
    internal partial class WebView2CustomWebUi
    {
        /// <summary>The name under which the page reaches the program's object.</summary>
        public string ObjectName { get; private set; }

        public IWebProcessManager WebProcessManager { get; private set; }

        public void DefineObject(string name) => ObjectName = name;

        public void SetWebProcessManager(IWebProcessManager manager) => WebProcessManager = manager;
    }
}

namespace LanvaNo.Windows
{
    public partial class CustomMailAccountOptionWindow
    {
        /// <summary>The register window's account, as its manual page edits it.</summary>
        public CustomMailAccountOptionWindow(MailAccountRegisterVM viewModel) : this(viewModel.MailAccount)
        {
        }
    }
}
