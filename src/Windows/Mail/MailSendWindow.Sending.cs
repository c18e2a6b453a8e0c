/*
 * Runs the compose window's load, draft and send steps. The save handler prepares the view model,
 * uploads attachments when the upload area is visible, writes the editor contents back and sends
 * the mail or circulation, then hides the window, runs an optional follow-up and closes. The UI is
 * locked before each async step (IsEnabled, DockPanel, wait indicator, splash screen) and unlocked
 * in catch or finally blocks, so a failure leaves the window usable. Editor state is restored
 * after draft preparation and after a failed send.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailSendWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailSendWindow : BaseWindow
    {
        private async Task LoadEditorContentsAsync()
        {
            // If the editor is not ready yet, nothing is loaded.
            if (this.mecEditorControl.IsEditorReady)
            {
                await this.mecEditorControl.SetEditorContentAsync(0, this.viewModel.HeaderHtml);
                await this.mecEditorControl.SetEditorContentAsync(-2, this.viewModel.BodyHtml);
            }
        }

        private async Task LoadInitDataAsync()
        {
            // The window is re-enabled here only when loading fails; after a successful load it
            // stays disabled.
            this.IsEnabled = false;

            try
            {
                this.initData = await this.viewModel.LoadMailSendDataAsync();
            }
            catch
            {
                this.IsEnabled = true;
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and reported as false instead of being thrown; the splash screen is
        /// hidden and editor state restored in every case.
        /// </summary>
        private async Task<bool> TryPrepareAsync()
        {
            try
            {
                this.loadingDecorator.IsSplashScreenShown = true;

                try
                {
                    await this.ApplyEditorContentsAsync();
                    await this.SaveDraftAsync();
                }
                finally
                {
                    this.RestoreEditorState();
                    this.loadingDecorator.IsSplashScreenShown = false;
                }

                return true;
            }
            catch (Exception exc)
            {
                ApplicationLog.Current.Error(exc);
                return false;
            }
        }

        private async void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            await this.CloseWindowAsync();
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.PrepareSend();

            // The upload runs before the wait indicator appears and outside the try blocks below.
            if (this.viewModel.IsUploadVisible)
            {
                await this.viewModel.UploadAttachmentsAsync();
            }

            this.WaitIndicator.DeferedVisibility = true;
            this.WaitIndicator.Content = StringResourceLoader.GetString(20189);
            this.DockPanel.IsEnabled = false;

            try
            {
                try
                {
                    this.mecEditorControl.Focus();

                    await this.ApplyEditorContentsAsync();
                    await this.SendMailOrCirculationAsync();

                    this.OnMailSent();
                }
                catch
                {
                    // Editor state is restored only when applying or sending fails, and the
                    // exception is rethrown.
                    this.RestoreEditorState();
                    throw;
                }
            }
            finally
            {
                this.DockPanel.IsEnabled = true;
                this.WaitIndicator.Content = null;
                this.WaitIndicator.DeferedVisibility = false;
            }

            // Reached only after a successful send, because any earlier exception leaves the
            // handler.
            this.Hide();

            try
            {
                if (await this.ConfirmAfterSendAsync())
                {
                    this.RunAfterSend();
                }
            }
            catch (Exception exc)
            {
                ApplicationLog.Current.Error(exc);
            }
            finally
            {
                // Runs in finally, so the window closes (a dialog with a positive result) even if
                // the post-send confirmation or follow-up action throws. The mail is already sent
                // at this point.
                this.CloseAfterSend();
            }
        }

        private async void ComboBoxSignMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any Tab except plain Shift+Tab, or Enter, jumps into the editor; marking the event
            // handled stops the default focus move.
            if ((e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift) ||
                e.Key == Key.Enter)
            {
                e.Handled = true;

                await this.MoveFocusToEditorAsync();
            }
        }

        private async void ButtonReload_Click(object sender, RoutedEventArgs e)
        {
            await this.ReloadAsync();
        }
    }
}
