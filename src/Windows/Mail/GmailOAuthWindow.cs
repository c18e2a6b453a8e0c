/*
 * Shows a dialog that hosts a WebView2 browser, loads the OAuth verification URL published by the
 * view model, and closes itself when a caller's task finishes. The URL may arrive before or after
 * the browser core is ready, so both paths call ShowRequestPage, which navigates only once both
 * are present. Closing unsubscribes from the view model and disposes the browser.
 */
using DevExpress.Xpf.Core;
using Microsoft.Web.WebView2.Wpf;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal class GmailOAuthWindow : BaseWindow
    {
        private readonly MailAccountRegisterVM viewModel;
        private readonly WebView2 webView = new WebView2();
        /// <summary>
        /// Stays null until the view model raises a change for OAuthVerificationUrl.
        /// </summary>
        private Uri requestUri;

        private bool isBrowserInitialized;
        /// <summary>
        /// Lets the completion continuation skip Close when the user has already closed the window.
        /// </summary>
        private bool isClosed;

        public GmailOAuthWindow(MailAccountRegisterVM viewModel)
        {
            this.viewModel = viewModel;

            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            this.Content = this.webView;
            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Title = StringResourceLoader.GetString(32078);
        }

        /// <summary>
        /// 다음 작업을 수행한 후 창을 닫습니다.
        /// </summary>
        /// <param name="completion">완료를 기다릴 작업입니다. 완료되면 창을 닫습니다.</param>
        public Task ShowUntil(Task completion)
        {
            // The continuation runs however completion ends, including faults and cancellation,
            // and moves Close onto the UI thread through the Dispatcher.
            completion.ContinueWith((task) => this.Dispatcher.InvokeAsync(() =>
            {
                if (!this.isClosed)
                {
                    this.Close();
                }
            }));

            return this.ShowDialogAsync();
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            // Navigation waits until the browser core exists; a URL that arrived earlier is shown
            // right after.
            await this.webView.EnsureCoreWebView2Async();
            this.isBrowserInitialized = true;

            this.ShowRequestPage();

            base.OnContentRendered(e);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.viewModel.OAuthVerificationUrl))
            {
                // The Uri constructor throws if the URL is null or not absolute.
                this.requestUri = new Uri(this.viewModel.OAuthVerificationUrl);

                this.ShowRequestPage();
            }
        }

        private void ShowRequestPage()
        {
            if (this.isBrowserInitialized && this.requestUri != null)
            {
                this.webView.Source = this.requestUri;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            this.isClosed = true;

            // Detaching stops later URL changes from reaching the closed window.
            this.viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;

            base.OnClosed(e);

            this.webView.Dispose();
            this.Content = null;
        }
    }
}
