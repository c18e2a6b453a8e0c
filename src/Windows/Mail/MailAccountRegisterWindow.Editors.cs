/*
 * Event handlers and helpers for the mail account registration window's editors and pages.
 * Pressing Enter in an editor moves focus onward, and when that editor's data is a valid URL test
 * matching a known setting, that setting becomes the selected manual one. The data file page opens
 * only when the view model has a mail directory; otherwise the dialog closes with a true result.
 * Closing the window signals the authorization cancellation, clears the shared registration cache
 * and disposes the OAuth browser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Controls;
using DevExpress.Xpf.Core;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using Jaldevo.App.Windows;
using System.Net.Http;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace LanvaNo.Windows.Mail
    {
    public partial class MailAccountRegisterWindow
        {
        #region Event

        private void Editor_KeyDown(object sender, KeyEventArgs e)
            {
            switch (e.Key)
                {
                case Key.Enter:
                    {
                    if (sender is BaseEdit editor)
                        {
                        FocusToNext(editor);
                        editor.EditValue = editor.EditValue;

                        // A setting matches only when Server, EncryptType and Port all equal the
                        // test's values; the first match wins, and with no match the current
                        // selection is kept.
                        if (editor.DataContext is UrlTest urlTest && urlTest.IsValid &&
                            viewModel.AllMailAccountSettings.FirstOrDefault(p =>
                                p.Server == urlTest.Url && p.EncryptType == urlTest.EncryptType &&
                                p.Port == urlTest.Port) is { } mailAccountSetting)
                            {
                            viewModel.SelectedManualMailAccountSetting = mailAccountSetting;
                            }
                        }

                    break;
                    }
                }
            }

        private void FocusToEditor(BaseEdit editor)
            {
            // Focus is queued at Background priority on the calling thread's dispatcher, so it
            // runs after pending higher-priority work; the returned true is not used.
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                editor.Focus();

                return true;
            }, DispatcherPriority.Background);
            }

        /// <summary>
        /// Anything that is not a BaseEdit, including null, is ignored.
        /// </summary>
        private void FocusToNext(object element)
            {
            BaseEdit nextEditor = element as BaseEdit;

            if (nextEditor is not null)
                {
                nextEditor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

        private void CbeMailServerType_PopupClosed(object sender, ClosePopupEventArgs e)
            {
            this.FocusToNext(sender);
            // Marking the event handled stops later handlers from acting on the popup closing
            // after focus has moved.
            e.Handled = true;
            }

        private void MoveToDataFilePathSelectionPage()
            {
            MailAccountRegisterVM mailAccountRegisterModel = viewModel;
            // A null MailDirectory skips the file path page and ends the dialog as accepted.
            if (mailAccountRegisterModel.MailDirectory != null)
                {
                TabControl.SelectedItem = this.TiDataFilePathSelection;
                }
            else
                {
                DialogResult = true;
                }
            }
        
        private void BtnSelectMailFilePath_Click(object sender, RoutedEventArgs e)
            {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            // The file need not exist, so a new file name can be typed in.
            fileDialog.CheckFileExists = false;
            fileDialog.Filter = MailStrings.SearchMailFile_Filter;
            // With a path already entered, the dialog opens in its folder with its file name
            // filled in.
            if (!string.IsNullOrEmpty(this.beMailDirectory.Text))
                {
                fileDialog.InitialDirectory = Path.GetDirectoryName(this.beMailDirectory.Text);
                fileDialog.FileName = Path.GetFileName(this.beMailDirectory.Text);
                }

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                this.beMailDirectory.Text = fileDialog.FileName;
                }
            }
        
        private void DataFilePath_Click(object sender, RoutedEventArgs e)
            {
            // The mail is loaded before the dialog closes with a true result.
            viewModel.LoadUserMail();
            DialogResult = true;
            }

        private void BaseWindow_Closed(object sender, EventArgs e)
            {
            authorizationCancellation.Cancel();

            MailAccountRegisterCache.Cache = null;
            oauthWebBrowser.Dispose();
            }
        
        #endregion

        #region Function

        private async void TeManualDetailEmail_LostFocus(object sender, RoutedEventArgs e)
            {
            //try to verify email
            string emailValue = this.teManualDetailEmail.Text.Trim();
            // Only a well-formed address triggers the lookup, so partial input never queries the
            // domain.
            if (new EmailAddressAttribute().IsValid(emailValue))
                {
                IReadOnlyList<string> serversByDomain = await MxRecordHelper.GetServersByDomain(teManualDetailEmail.GetEmailDomain());
                // A null or empty result leaves the incoming server field as it was; otherwise the
                // first returned server is used.
                if (serversByDomain is not null && serversByDomain.Any())
                    {
                    teManualIncomingServer.Text = serversByDomain[0];
                    }
                }
            }

        private void ManualAccountCustomOption_Click(object sender, RoutedEventArgs e)
            {
            this.ShowManualCustomOption();
            }

        private void ShowManualCustomOption()
            {
            // The options window gets the same view model, so its changes apply to this
            // registration; ShowDialog blocks until it closes.
            CustomMailAccountOptionWindow window = new CustomMailAccountOptionWindow(viewModel);
            window.Owner = this;
            window.ShowDialog();
            }

        #endregion
        }
    }
