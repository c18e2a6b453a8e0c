using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Microsoft.Identity.Client;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App;
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.Windows;
using Jaldevo.Core;
using LanvaNo.Controls;
using LanvaNo.Extensions;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Mail
{
    public partial class MailAccountRegisterWindow : BaseWindow
    {
        private readonly MailAccountRegisterVM viewModel;
        private readonly CancellationTokenSource authorizationCancellation;

        /// <summary>
        /// Read after the dialog closes to hand the configured account back to the caller.
        /// </summary>
        public MailAccount MailAccount => viewModel.MailAccount;

        #region Constructors

        public MailAccountRegisterWindow(MailAccount reconnectAccount = null)
        {
            // Created before any authorization runs, so every Exchange or Outlook sign-in shares
            // this one token source for the window's lifetime.
            authorizationCancellation = new CancellationTokenSource();

            // The view model is built from this window and set as DataContext before
            // InitializeComponent, so XAML bindings resolve against it when the controls are
            // created.
            DataContext = CreationHelper.CreateComplexPocoViewModel(this);
            InitializeComponent();

            // The same instance is kept in a field so code-behind calls reach the object the
            // bindings use.
            viewModel = (MailAccountRegisterVM)DataContext;

            // A null account means a new registration; otherwise the view model is primed for
            // reconnecting that account before the window loads.
            if (reconnectAccount != null)
                viewModel.SetReconnectAccount(reconnectAccount);
        }

        #endregion

        #region WebBrowser Setup

        /// <summary>
        /// Flag to indicate we've already started the WebView2 backend initialization.
        /// </summary>
        private bool isWebBrowserInitializeStarted;

        #endregion

        #region Events

        /// <summary>
        /// Initializes the window contents when the window is loaded.
        /// </summary>
        private async void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Configure initial UI state and UI data
            await viewModel.InitializeUI();
        }

        /// <summary>
        /// Initializes the OAuth authentication flow when the window is first displayed.
        /// Only executes authentication if on the OAuth tab.
        /// </summary>
        private async void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            // Only the OAuth tab starts a sign-in on first render; other tabs wait for a button
            // click.
            if (TabControl.SelectedItem == TiOauth)
                await viewModel.GetMs365Token();
        }

        /// <summary>
        /// Handles the window size changed event and triggers control layout refresh.
        /// Ensures all controls display correctly after window resizing.
        /// </summary>
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Layout is refreshed after every resize so controls redraw at the new size.
            BaseWindowExt.OnSizeChanged(this);
        }

        #region Gmail

        /// <summary>
        /// Handles clicking the Gmail sign-in button.
        /// </summary>
        private async void Gmail_Click(object sender, RoutedEventArgs e)
        {
            await MoveToGmail();
        }

        /// <summary>
        /// Moves the account registration window to the OAuth tab and starts the Gmail sign-in.
        /// </summary>
        private Task MoveToGmail(string email = null)
        {
            TabControl.SelectedItem = TiOauth;

            // Gmail goes through the general OAuth sign-in rather than the MSAL path used by
            // Exchange and Outlook.
            return SignInWithOAuth(MailSecurityProtocolEnum.Oauth);
        }

        #endregion

        #region Exchange

        /// <summary>
        /// Handles clicking the exchange sign-in button.
        /// </summary>
        private async void Exchange_Click(object sender, RoutedEventArgs e)
        {
            await MoveToExchange();
        }

        /// <summary>
        ///  Moves the account registration window to the Exchange tab and starts the Exchange authorization.
        /// </summary>
        private Task MoveToExchange(string email = null)
        {
            TabControl.SelectedItem = TiExchange;

            return AuthorizeExchange();
        }

        /// <summary>
        /// Handles the exchange OK button click event and authenticates the user with the specified email address.
        /// </summary>
        private async void BtnExchangeOk_Click(object sender, RoutedEventArgs e)
        {
            // The first click on the Exchange tab switches to the manual tab and runs
            // authorization to fill in the credentials; a click from any other tab creates the
            // account.
            if (TabControl.SelectedItem == TiExchange)
            {
                TabControl.SelectedItem = TiManual;
                await AuthorizeExchange();
            }
            else
            {
                viewModel.CreateMailAccount();
            }
        }

        /// <summary>
        /// Authenticates the user with Microsoft Exchange using MSAL OAuth flow.
        /// </summary>
        private async Task AuthorizeExchange()
        {
            var cancellationToken = authorizationCancellation.Token;

            // The shared cancellation token is passed so a pending token request can be stopped
            // through the window's token source.
            var token = await viewModel.AcquireToken(cancellationToken);
            // Credentials are written to the card only after a token has been acquired.
            await viewModel.SetCredentialToCard(token);
        }

        #endregion

        #region Outlook

        /// <summary>
        /// Handles clicking the Outlook sign-in button.
        /// </summary>
        private async void Outlook_Click(object sender, RoutedEventArgs e)
        {
            await MoveToOutlook();
        }

        /// <summary>
        /// Moves the account registration window to the Outlook tab and starts the Outlook authorization.
        /// </summary>
        private Task MoveToOutlook(string email = null)
        {
            TabControl.SelectedItem = TiOutlook;

            return AuthorizeOutlook();
        }

        /// <summary>
        /// It is the OutLook OK button click event.
        /// </summary>
        private async void BtnOutlookOk_Click(object sender, RoutedEventArgs e)
        {
            // Same two-step behaviour as the Exchange button: authorize from the Outlook tab,
            // create the account from anywhere else.
            if (TabControl.SelectedItem == TiOutlook)
            {
                TabControl.SelectedItem = TiManual;
                await AuthorizeOutlook();
            }
            else
            {
                viewModel.CreateMailAccount();
            }
        }

        /// <summary>
        /// Authenticates the user with Microsoft Outlook using MSAL OAuth flow.
        /// </summary>
        private async Task AuthorizeOutlook()
        {
            var cancellationToken = authorizationCancellation.Token;

            var token = await viewModel.AcquireToken(cancellationToken);
            await viewModel.SetCredentialToCard(token);
        }

        #endregion

        #region Shared Mailbox

        private void SharedMailbox_Click(object sender, RoutedEventArgs e)
        {
            // Hosts are loaded before the tab switch so the host combo box has its items when it
            // takes focus.
            viewModel.LoadHostCollection();
            MoveToSharedMailbox();
        }

        private void MoveToSharedMailbox()
        {
            TabControl.SelectTabItem(TiSharedMailbox);
            // Focus goes to the host box's text field so the user can type a host straight away.
            BaseWindowExt.FocusComboBoxTextbox(this, cbeSharedMailboxHost);
        }
        #endregion
        #endregion
    }
}
