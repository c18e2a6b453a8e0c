/*
 * Runs a modal sign-in dialog over a SignInVM data context: a successful sign-in ends the dialog
 * with DialogResult true, and close or cancel ends it with false. Once the content is rendered, it
 * focuses the first empty field, initializes the view-model data, may lock the user ID to a fixed
 * value, and may try an automatic sign-in. Sign-in can start from the button, from Enter in the
 * password box, or from outside through SignInByToken on the instance that GetCurrentWindow finds.
 * A static helper reads an encrypted value from the current user's registry and decrypts it.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using JaldevoApp = Jaldevo.App;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml
    /// </summary>
    public partial class SignInWindow : BaseWindow
    {
        /// <summary>
        /// Shared by all instances; Wrapped sends focus from the last control back to the first
        /// instead of stopping there.
        /// </summary>
        private static readonly TraversalRequest nextDirection = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
        private readonly string fixedUserId;
        private readonly bool canSignInAuto;

        private SignInVM ViewModel => (SignInVM)this.DataContext;

        /// <summary>
        /// A given windowPosition sets the bounds; without one the window is centered and kept
        /// topmost. The fixed user ID and auto sign-in flag are only stored here and are acted on
        /// once the content is rendered.
        /// </summary>
        public SignInWindow(SignInVM signInVM, WindowPosition windowPosition = null, string fixedUserId = null, bool canSignInAuto = false)
        {
            InitializeComponent();

            if (windowPosition != null)
                windowPosition.SetWindowBound(this);
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Topmost = true;
            }

            this.DataContext = signInVM;
            this.fixedUserId = fixedUserId;
            this.canSignInAuto = canSignInAuto;
        }

        #region Event

        #region Control Handler

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void BtnSignIn_Click(object sender, RoutedEventArgs e)
        {
            // Only the personal path sets DialogResult in this window after a successful sign-in.
            if (this.ViewModel.IsOrganization)
                this.ViewModel.SignInOrganization();
            else
                await SignIn();
        }

        private void BtnSignUp_Click(object sender, RoutedEventArgs e)
        {   // 통합 계정 회원 가입 페이지 Open.
            Process.Start(new ProcessStartInfo(JaldevoApp.LanvaNo.SignUpUrl) { UseShellExecute = true });
            e.Handled = true;
        }

        private void HlSettings_Click(object sender, RoutedEventArgs e)
        {
            OpenSettingView();
        }

        private async void WSignIn_ContentRendered(object sender, EventArgs e)
        {
            SetFocus();

            this.ViewModel?.InitializeData();

            // The fixed ID is applied after InitializeData and made read-only, so only the
            // password can be entered.
            if (string.IsNullOrWhiteSpace(this.fixedUserId) == false)
            {
                this.ViewModel.SetUserInfo(this.fixedUserId);
                tbUserID.IsReadOnly = true;
            }

            if (this.canSignInAuto == false)
                return;

            // The dialog closes only if the auto attempt left the view model signed in; otherwise
            // it stays open for manual entry.
            await this.ViewModel.SignInAuto();

            if (this.ViewModel.IsSignedIn)
                this.DialogResult = true;
        }

        private void WSignIn_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            // Enter in the password box moves focus to the sign-in button, as a click would, and
            // then runs the same handler; Enter in any other editor advances focus instead.
            if (ReferenceEquals(e.Source, pbePassword))
            {
                btnSignIn.Focus();
                BtnSignIn_Click(btnSignIn, null);
                return;
            }

            if (e.Source is BaseEdit baseEdit)
                baseEdit.MoveFocus(nextDirection);
        }

        private void WSignIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Drag failures are shown as an error dialog rather than escaping the mouse
                // handler.
                DragMove();
            }
            catch (Exception ex)
            {
                DialogUtilHelper.ShowError(ex, JaldevoApp.LanvaNo.CommonCaption, JaldevoApp.LanvaNo.CantMoveForm);
            }
        }

        private async void HlUpdate_Click(object sender, RoutedEventArgs e)
        {
            await this.UpdateSetup(null);
        }

        private void HyperLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        #endregion

        #endregion

        #region Helper Method

        public static SignInWindow GetCurrentWindow()
        {
            // Returns null when no sign-in window is open.
            return JaldevoApp.LanvaNo.AppSession.Windows.OfType<SignInWindow>().FirstOrDefault();
        }

        /// <summary>
        /// Ignored once signed in; otherwise the window is brought to the front and signed in with
        /// the token.
        /// </summary>
        public async Task SignInByToken(string tokenInfo)
        {
            if (this.ViewModel.IsSignedIn)
                return;

            Activate();
            await SignIn(tokenInfo);
        }

        private async Task SignIn(string tokenInfo = null)
        {
            // A sign-in already in progress makes further clicks or token calls return at once.
            if (this.ViewModel.IsBusy)
                return;

            try
            {
                await this.ViewModel.SignIn(tokenInfo);
                // Sign-in info is saved and the dialog closed only if SignIn completed without
                // throwing; on failure focus returns to the first empty field and the exception is
                // rethrown.
                this.ViewModel.SaveSignInInfo();
                this.DialogResult = true;
            }
            catch
            {
                SetFocus();
                throw;
            }
        }

        private void OpenSettingView()
        {
            new SignInSettingWindow(this).ShowDialog();
        }

        /// <summary>
        /// With a user ID but no password, the password box gets focus; with both filled, the
        /// sign-in button does.
        /// </summary>
        private void SetFocus()
        {
            if (string.IsNullOrWhiteSpace(this.ViewModel.UserId))
            {
                this.tbUserID.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(this.ViewModel.Password))
            {
                this.pbePassword.Focus();
                return;
            }

            this.btnSignIn.Focus();
        }

        private void TabButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Swallowing mouse-down on an already checked tab makes clicking the selected tab
            // again do nothing.
            if ((sender as SimpleButton)?.IsChecked == true)
                e.Handled = true;
        }

        internal static string ReadProtectedRegistryValue(string name, string decryptKey)
        {
            var enResult = string.Empty;

            // An absent key or value yields an empty string; stored bytes are decrypted with the
            // UTF-8 bytes of decryptKey and decoded as UTF-8.
            using (var userIdKey = Registry.CurrentUser.OpenSubKey(JaldevoApp.LanvaNo.EncryptedUserInfoRegKey, false))
            {
                var enData = (byte[])userIdKey?.GetValue(name);
                if (enData != null)
                {
                    var decData = SecurityHelper.DecryptBytes(enData, Encoding.UTF8.GetBytes(decryptKey));
                    enResult = Encoding.UTF8.GetString(decData);
                }
                else
                    enResult = string.Empty;
            }

            return enResult;
        }

        #endregion
    }
}
