/*
 * Hosts a WebView2 browser that shows a purchase page next to a free-trial button. Refresh builds
 * the purchase URL, shows the free-trial panel while the trial is unused, starts the browser core
 * if needed and navigates. The navigation handler keeps only URLs containing the purchase marker
 * inside the control. Other http or https links are rebuilt and opened in the system browser. The
 * browser is disposed when the host window closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Jaldevo.App.Data;
using LanvaNo.ViewModel;



namespace LanvaNo.Controls.Mma {
    public partial class MmaPromotionControl : UserControl {
        #region Ctor

        public MmaPromotionControl() {
            InitializeComponent();
        }

        #endregion

        #region Event
        public event EventHandler FreeTrialGot;
        #endregion


        #region Property
        PortalVM ViewModel {
            get {
                return DataContext as PortalVM;
            }
        }

        #endregion

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // The flag keeps the Closed handler from being attached more than once, since Loaded
            // can fire again when the control is re-added to the visual tree.
            if (!isInitialized) {
                Window.GetWindow(this).Closed += (_s, _e) => {
                    webBrowser.Dispose();
                };

                isInitialized = true;
            }
        }

        /// <summary>
        /// On success, shows the applied message with the licensing value, raises FreeTrialGot and
        /// stops. On failure, shows the transformed error instead.
        /// </summary>
        private async void BtnGetFreeTrial_Click(object sender, RoutedEventArgs e) {
            (Result<int> licensingResult, string contactEmailAddress) = await ViewModel.MmaVM.GetFreeTrialAsync();

            if (licensingResult.IsSuccess) {
                ShowHelpers.ShowInformation(this, LanvaNo.Controls.Resources.Resources.Msg_FreeTrialApplied, licensingResult.Value);

                if (FreeTrialGot != null)
                    FreeTrialGot(this, EventArgs.Empty);

                return;
            }

            ShowHelpers.ShowError(this, WebAccess.TransformErrorMessage(licensingResult));
        }


        private async void WebBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e) {
            if (string.IsNullOrEmpty(e.Uri)) {
                e.Cancel = true;
                return;
            }

            // Cancel is set before any await, because a change made after the handler yields no
            // longer affects the navigation.
            if (e.Uri.Contains(Constants.PURCHASE_WITH_SOURCE))
                return;

            e.Cancel = true;

            if (!IsWebUrl(e.Uri))
                return;

            string url = await WebAccess.BuildUrlAsync(e.Uri);

            // The rebuilt URL is checked again, so only absolute http or https addresses are
            // passed to the shell.
            if (!IsWebUrl(url))
                return;

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private static bool IsWebUrl(string url) {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        #endregion

        #region Methods

        public async Task Refresh() {
            string url = await WebAccess.BuildUrlAsync(Constants.PURCHASE_WITH_SOURCE);

            //Show get free trial panel
            if (!ViewModel.MmaVM.IsFreeTrialUsed)
                spGetFreeTrial.Visibility = Visibility.Visible;

            if (webBrowser.CoreWebView2 == null) {
                // A pending initialization is reused, so overlapping Refresh calls await one task
                // instead of starting a second.
                if (initializeTask == null || initializeTask.IsCompleted) {
                    initializeTask = webBrowser.EnsureCoreWebView2Async();
                }

                await initializeTask;
            }

            webBrowser.CoreWebView2.Navigate(url);
        }


        #endregion

        #region Fields

        bool isInitialized = false;
        Task initializeTask;

        #endregion


    }

}
